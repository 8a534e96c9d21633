/*
 * Codes for where an item goes, from postal regions to stages of internal handling. Each has a
 * display text in its Description attribute; for example, TypeHelper.ToDescription gives "Rest of
 * the World" for International.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Where an item goes.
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
        Man = 11
    }
}
