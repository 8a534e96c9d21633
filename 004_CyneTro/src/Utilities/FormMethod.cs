/*
 * Holds the HTTP method names POST and GET as string constants.
 */
namespace CyneTro.Utilities
{
    class FormMethod
    {
        public const string POST = "POST";
        public const string GET = "GET";
    }
}
