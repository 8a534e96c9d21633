/*
 * Four titles numbered 1 to 4, each with a Description identical to its name.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum TitleTypes
    {
        [Description("Mr")]
        Mr = 1,

        [Description("Mrs")]
        Mrs = 2,

        [Description("Miss")]
        Miss = 3,

        [Description("Ms")]
        Ms = 4
    }
}
