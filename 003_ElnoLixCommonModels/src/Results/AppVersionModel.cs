/*
 * Pairs an application version string with a URL.
 */
namespace ElnoLix.CommonModels.Results
{
    public class AppVersionModel
    {
        public string Version { get; set; }

        public string URL { get; set; }
    }
}
