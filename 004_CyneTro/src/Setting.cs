/*
 * Resolves server URLs from an optional postbox.ini beside the entry executable, falling back to
 * the app's own config. It also holds process-wide tray and upload-batch state, from which it
 * derives whether work is in progress, which other code checks before exiting or updating.
 */
using System;
using System.IO;
using System.Configuration;
using System.Windows.Forms;
using System.Reflection;

namespace CyneTro
{
    class Setting
    {
        private static readonly string CustomConfigurationFilename = "postbox.ini";
        /// <summary>
        /// The path is based on the entry assembly's folder, not the working directory, so the
        /// override is found however the app is launched.
        /// </summary>
        private static readonly string CustomConfigurationFile = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), CustomConfigurationFilename);

        private static readonly string ApiUrlKey = "ApiUrl";
        private static readonly string MatrixUrlKey = "MatrixUrl";
        public static string Server { get { return GetAppSetting(ApiUrlKey); } }
        public static string Matrix { get { return GetAppSetting(MatrixUrlKey); } }

        public const string ProjectName = "Postbox";
        /// <summary>
        /// The data folder is the machine-wide application data folder plus "Postbox", shared by
        /// all users of the machine.
        /// </summary>
        public static string DataDirectory { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ProjectName); } }
        public static bool InstalledMode { get { return true; } }
        public static NotifyIcon TrayIcon { get; set; }
        public static Guid? UnderProcessBatchId { get; set; }
        public static Guid? UnderProcessLeftBatchId { get; set; }
        public static bool IsAppProccessing {
            get
            {
                // Processing counts as active when either the dropped-file batch or the left-file
                // batch has an id set.
                return IsAppProccessingleftFile || IsAppProccessingDroppedFile ;
            }
        }

        public static bool IsAppProccessingleftFile
        {
            get
            {
                // A null Guid? converts to an empty string, so this is true exactly when
                // UnderProcessLeftBatchId has a value.
                return !String.IsNullOrEmpty(UnderProcessLeftBatchId.ToString());
            }
        
        }
        public static bool IsAppProccessingDroppedFile
        {
            get
            {
                return !String.IsNullOrEmpty(UnderProcessBatchId.ToString());
            }
        }

        private static string GetCustomConfiguration(string key)
        {
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = CustomConfigurationFile };
            // postbox.ini is read as a .NET configuration file, so it must contain XML with an
            // appSettings section. It is reopened on every Server or Matrix read, so edits apply
            // without a restart.
            System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            var appSection = configuration.GetSection("appSettings") as AppSettingsSection;
            var value = appSection.Settings[key]?.Value;
            return value;
        }

        private static string GetAppSetting(string key)
        {
            if(File.Exists(CustomConfigurationFile))
            {
                var value = GetCustomConfiguration(key);
                // An override that is missing, empty or whitespace falls back to the app.config
                // value for the same key.
                if(!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
            }

            return ConfigurationManager.AppSettings[key];
        }
    }
}
