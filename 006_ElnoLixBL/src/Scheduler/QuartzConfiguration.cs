/*
 * Custom configuration section, read under the name "QuartzConfiguration", that holds a flat list
 * of key/value elements. The section exposes them through Settings, and the collection builds each
 * element and keys it by Key. The constants name the keys that QuartzSettings looks up and that
 * QuartzJobScheduler copies into the Quartz properties.
 */
using System.Configuration;

namespace ElnoLix.BL.Scheduler
{
    public class QuartzConfiguration : ConfigurationSection
    {
        public const string QUARTZ_INSTANCE_NAME = "quartz.scheduler.instanceName";
        public const string QUARTZ_SIMPLE_THREADPOOL_TYPE = "Quartz.Simpl.SimpleThreadPool, Quartz";
        public const string QUARTZ_THREADPOOL_THREADCOUNT = "quartz.threadPool.threadCount";
        public const string QUARTZ_THREADPOOL_THREADPRIORITY = "quartz.threadPool.threadPriority";
        public const string QUARTZ_XMLPLUGIN_TYPE = "quartz.plugin.xml.type";
        public const string QUARTZ_XMLFILENAME = "quartz.plugin.xml.fileNames";

        /// <summary>
        /// An empty name with IsDefaultCollection lets the key/value elements sit directly inside
        /// the section tag, with no wrapper element.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public QuartzConfigurationCollection Settings
        {
            get
            {
                return (QuartzConfigurationCollection)this[string.Empty];
            }
        }

        public static QuartzConfiguration GetConfig()
        {
            // ConfigurationManager.GetSection returns null when no section of this name is
            // declared, so callers get null back.
            return (QuartzConfiguration)ConfigurationManager.GetSection("QuartzConfiguration");

        }
    }

    [ConfigurationCollection(typeof(QuartzConfigurationElement))]
    public class QuartzConfigurationCollection : ConfigurationElementCollection
    {
        public QuartzConfigurationElement this[int idx]
        {
            get
            {
                return (QuartzConfigurationElement)BaseGet(idx);
            }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new QuartzConfigurationElement();
        }

        /// <summary>
        /// Each entry in the collection is identified by its Key value.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return((QuartzConfigurationElement)element).Key;
        }
    }

    public class QuartzConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Key is required. Value is optional and defaults to an empty string when left out.
        /// </summary>
        [ConfigurationProperty("key", DefaultValue = "", IsKey = true, IsRequired = true)]
        public string Key
        {
            get { return this["key"].ToString(); }
            set { this["key"] = value; }
        }

        [ConfigurationProperty("value", DefaultValue = "", IsKey = false, IsRequired = false)]
        public string Value
        {
            get { return (string)this["value"]; }
            set { this["value"] = value; }
        }
    }

}
