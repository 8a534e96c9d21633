/*
 * Builds a display string from the version of the assembly that contains this code.
 */
using System;
using System.Reflection;

namespace CyneTro.Utilities
{
    class ProgramVersionInfo
    {
        /// <summary>
        /// This function returns application version.
        /// </summary>
        /// <returns></returns>
        public string GetVersionString()
        {
            // Stays empty when neither the assembly nor its version can be read, so callers get ""
            // rather than null.
            string versionString = string.Empty;
            Assembly execAssembly = Assembly.GetExecutingAssembly();
            if (execAssembly != null)
            {
                Version version = execAssembly.GetName().Version;
                if (version != null)
                {
                    versionString = $"v{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
                }
            }
            return versionString;
        }
    }
}
