using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Where an item goes. The business logic reads one destination under several names (the
    /// address check, pricing, invoicing and the carrier exports each use their own), so those
    /// names share the value of the destination they stand for.
    /// </summary>
    public enum DestinationCode
    {
        [Description("UK")]
        Local = 1,
        [Description("Europe")]
        Eu = 2,
        [Description("Rest of the World")]
        International = 3,
        [Description("Channel Islands")]
        ChannelIslands = 4,
        [Description("UK (unsorted)")]
        UKV = 5,
        [Description("Unknown")]
        Unknown = 6,
        [Description("Mail label")]
        MailLabel = 7,
        [Description("Post Tray")]
        PostTray = 8,
        [Description("Post Van")]
        Van = 9,
        [Description("Post Room")]
        Room = 10,
        [Description("Postman")]
        Man = 11,

        [Description("UK")]
        LOCAL = Local,
        [Description("UK")]
        NationalUnSorted = Local,
        [Description("Europe")]
        EU = Eu,
        [Description("Europe")]
        EUR = Eu,
        [Description("Europe")]
        Europe = Eu,
        [Description("Europe")]
        EuropeInternational = Eu,
        [Description("Rest of the World")]
        RoW = International,
        [Description("Rest of the World")]
        ROW = International,
        [Description("Rest of the World")]
        RestOfWorld = International,
        [Description("Rest of the World")]
        RestOfTheWorld = International,
        [Description("Rest of the World")]
        WorldwideInternational = International
    }
}
