/*
 * Holds the single client name constant used for API authentication.
 */
namespace ElnoLix.Utilities.Constant
{
    public static class ApiAuthentication
    {
        public const string API_AUTH_CLIENT_CLOUD = "PostboxCloud";
    }
}
