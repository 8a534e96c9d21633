/*
 * Read-only accessors that fetch each Quartz setting from the QuartzConfiguration section by key.
 * Every property calls GetValue with one of the QuartzConfiguration constants.
 */
using System.Configuration;

namespace ElnoLix.BL.Scheduler
{
    public static class QuartzSettings
    {
        public static string InstanceName
        {
            get { return GetValue(QuartzConfiguration.QUARTZ_INSTANCE_NAME); }
        }

        public static string ThreadPoolType
        {
            get { return GetValue(QuartzConfiguration.QUARTZ_SIMPLE_THREADPOOL_TYPE); }
        }

        public static string ThreadCount
        {
            get { return GetValue(QuartzConfiguration.QUARTZ_THREADPOOL_THREADCOUNT); }
        }

        public static string ThreadPriority
        {
            get { return GetValue(QuartzConfiguration.QUARTZ_THREADPOOL_THREADPRIORITY); }
        }

        public static string XmlPluginType
        {
            get { return GetValue(QuartzConfiguration.QUARTZ_XMLPLUGIN_TYPE); }
        }

        public static string XmlFileName
        {
            get { return GetValue(QuartzConfiguration.QUARTZ_XMLFILENAME); }
        }

        public static string GetValue(string key)
        {
            // If the section is not declared, config is null and reading Settings throws a
            // NullReferenceException.
            var config = (QuartzConfiguration)ConfigurationManager.GetSection("QuartzConfiguration");
            var settings = config.Settings;
            foreach(QuartzConfigurationElement setting in settings)
            {
                // Keys are compared ordinally and case-sensitively. The first match wins, and a
                // missing key gives an empty string.
                if(setting.Key == key)
                {
                    return setting.Value;
                }
            }
            return string.Empty;
        }
    }
}
