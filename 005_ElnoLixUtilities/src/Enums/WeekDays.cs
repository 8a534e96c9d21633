/*
 * Sunday = 0 through Saturday = 6 matches System.DayOfWeek, so (WeekDays)(int)DayOfWeek.Monday
 * yields Monday; each member's Description is its name.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum WeekDays
    {
        [Description("Sunday")]
        Sunday = 0,

        [Description("Monday")]
        Monday = 1,

        [Description("Tuesday")]
        Tuesday = 2,

        [Description("Wednesday")]
        Wednesday = 3,

        [Description("Thursday")]
        Thursday = 4,

        [Description("Friday")]
        Friday = 5,

        [Description("Saturday")]
        Saturday = 6
    }
}
