/*
 * Holds AND at 1 and OR at 2, so the default value 0 names neither.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ElnoLix.Utilities.Enums
{
    public enum LogicalOperators
    {
        [Display(Name = "AND")]
        [Description("AND")]
        AND = 1,

        [Display(Name = "OR")]
        [Description("OR")]
        OR = 2
    }
}
