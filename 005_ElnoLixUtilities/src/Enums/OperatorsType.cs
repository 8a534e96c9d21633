/*
 * Lists comparison operators with Description labels, numbered 1 to 9, so the default value 0
 * matches none.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum OperatorsType
    {
        /// <summary>
        /// Each negative form directly follows its positive: Equals is 1 and IsNotEqualTo 2,
        /// TextContains is 3 and TextDoesNotContain 4.
        /// </summary>
        [Description("Equals")]
        Equals = 1,

        [Description("Is not equal to")]
        IsNotEqualTo = 2,

        [Description("Text contains")]
        TextContains = 3,

        [Description("Text does not contain")]
        TextDoesNotContain = 4,

        [Description("Is greater than")]
        IsGreaterThan = 5,

        [Description("Is less than")]
        IsLessThan = 6,

        [Description("Is greater than (or equal to)")]
        IsGreaterThanOrEqualTo = 7,

        [Description("Is less than (or equal to)")]
        IsLessThanOrEqualTo = 8,

        [Description("Without")]
        Without = 9
    }
}
