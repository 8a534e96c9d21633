/*
 * Resolves URLs and paths for the app. An optional .ini-named config file beside the entry
 * assembly can override values from the normal app config, one key at a time. DataDirectory is a
 * fixed folder under CommonApplicationData.
 */
using System;
using System.IO;

namespace Elnolix.PdfDriver.Common
{
    public static class Settings
    {
        #region Fields

        private static readonly string CustomConfigurationFilename = "postbox.ini";

        /// <summary>
        /// The file is found next to the entry assembly, not in the working directory.
        /// </summary>
        private static readonly string CustomConfigurationFile =
            Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location),
                CustomConfigurationFilename);

        private static readonly string WebPdfDriverUrlKey = "WebPdfDriverUrl";
        private static readonly string ApiUrlKey = "ApiUrl";
        private static readonly string MatrixUrlKey = "MatrixUrl";

        #endregion

        #region Properties

        public static string ApiUrl => GetAppSetting(ApiUrlKey);

        public static string MatrixUrl => GetAppSetting(MatrixUrlKey);

        public static string WebPdfDriverUrl => GetAppSetting(WebPdfDriverUrlKey);

        public static string DataDirectory => Path.Combine(
                    Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                    "Postbox");

        #endregion

        #region Private methods

        private static string GetCustomConfiguration(string key)
        {
            // The override file is reopened and parsed on every property read; nothing is cached.
            var configFileMap = new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = CustomConfigurationFile };
            var configuration = System.Configuration.ConfigurationManager
                .OpenMappedExeConfiguration(configFileMap, System.Configuration.ConfigurationUserLevel.None);
            var appSettingsSection = configuration.GetSection("appSettings") as System.Configuration.AppSettingsSection;
            // A key missing from the file yields null instead of throwing.
            return appSettingsSection.Settings[key]?.Value;
        }

        private static string GetAppSetting(string key)
        {
            var value = File.Exists(CustomConfigurationFile)
                ? GetCustomConfiguration(key)
                : null;   

            // A missing file, a missing key or a blank value all fall back to the app config. For
            // example, ApiUrl="" in the file still gives the app config's ApiUrl.
            return string.IsNullOrWhiteSpace(value)
                ? System.Configuration.ConfigurationManager.AppSettings[key]
                : value;
        }

        #endregion
    }
}
