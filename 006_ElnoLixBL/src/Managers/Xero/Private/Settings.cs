/*
 * Reads the Xero OAuth2 client settings from the app configuration on each access. The scope
 * string is fixed in code, and CallbackUri throws if its setting is missing or is not a valid
 * absolute URI.
 */
using System;
using System.Configuration;

namespace ElnoLix.BL.Managers.Xero.Private
{
    public static class Settings
    {
        public static string ClientId => System.Configuration.ConfigurationManager.AppSettings["ClientId"];
        public static string ClientSecret => System.Configuration.ConfigurationManager.AppSettings["ClientSecret"];
        public static Uri CallbackUri => new Uri(System.Configuration.ConfigurationManager.AppSettings["CallbackUri"]);
        public static string Scope => "offline_access openid profile email accounting.settings accounting.transactions accounting.contacts";

    }
}
