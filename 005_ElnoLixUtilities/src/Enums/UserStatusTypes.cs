/*
 * Five user status values numbered 1 to 5, each with a Description matching its name; 0 matches
 * none.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum UserStatusTypes
    {
        [Description("Active")]
        Active = 1,

        [Description("Inactive")]
        Inactive = 2,

        [Description("Suspended")]
        Suspended = 3,

        [Description("Deleted")]
        Deleted = 4,

        [Description("Unconfirmed")]
        Unconfirmed = 5
    }
}
