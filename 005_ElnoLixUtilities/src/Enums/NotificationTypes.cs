/*
 * Gives notification levels, each with a Description label and a colour string from Colour.
 * Information is set to 1, so Warning, Critical and Success follow as 2 to 4.
 */
using System.ComponentModel;

using ElnoLix.Utilities.Attributes;

namespace ElnoLix.Utilities.Enums
{
    public enum NotificationTypes
    {
        [Colour("#87CEFA")]
        [Description("Info")]
        Information = 1,
        [Colour("#FFBF00")]
        [Description("Warning")]
        Warning,
        [Colour("red")]
        [Description("Critical")]
        Critical,
        [Colour("green")]
        [Description("Success")]
        Success,
        /// <summary>
        /// Cost is set to 5, the same value it would take implicitly, and it shares its colour
        /// string with Warning and TopUpBalance.
        /// </summary>
        [Colour("#FFBF00")]
        [Description("Cost")]
        Cost = 5,
        [Colour("#FFBF00")]
        [Description("Top up balance")]
        TopUpBalance = 6
    }
}
