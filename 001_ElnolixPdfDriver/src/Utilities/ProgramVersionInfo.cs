/*
 * Builds a display version string from the running assembly's version, written as v followed by
 * its four parts.
 */
using System.Reflection;

namespace Elnolix.PdfDriver.Utilities
{
    internal class ProgramVersionInfo
    {
        public string GetVersionString()
        {
            string versionString = string.Empty;
            Assembly assembly = Assembly.GetExecutingAssembly();
            if (assembly != null)
            {
                System.Version version = assembly.GetName().Version;
                if (version != null)
                {
                    versionString = $@"v{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
                }
            }
            return versionString;
        }
    }
}
