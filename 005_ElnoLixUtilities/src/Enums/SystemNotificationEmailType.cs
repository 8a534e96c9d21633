/*
 * Holds a single member whose value is fixed at 50, with a Description label.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum SystemNotificationEmailType
    {
        // Received Items
        [Description("Daily Received Items")]
        ReceivedItemsDaily = 50
    }
}
