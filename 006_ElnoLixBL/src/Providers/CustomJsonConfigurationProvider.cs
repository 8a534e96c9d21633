/*
 * Runs the normal JSON load, then copies every loaded value into ConfigurationManager.AppSettings.
 * Each value is stored under only the last colon-separated segment of its key, so code that reads
 * AppSettings also sees the JSON settings.
 */
using Microsoft.Extensions.Configuration.Json;
using System;
using System.Configuration;

namespace ElnoLix.BL.Providers
{
    public class CustomJsonConfigurationProvider : JsonConfigurationProvider
    {
        public CustomJsonConfigurationProvider(JsonConfigurationSource source) : base(source)
        {
        }

        public override void Load()
        {
            base.Load();

            foreach (var key in Data.Keys)
            {
                var splittedKey = key.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                var configKey = splittedKey[splittedKey.Length - 1]; //we need the final key (this removes all the prefixes added by .Net for menu:1:item...)
                var value = Data[key];
                // Set overwrites, so keys that share a last segment, such as "menu:1:item" and
                // "menu:2:item", leave only the value enumerated last under "item".
                ConfigurationManager.AppSettings.Set(configKey, value);
            }
        }
    }

}
