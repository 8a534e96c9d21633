/*
 * Gives repeat intervals whose Display and Description texts match. With no explicit values,
 * OneDay is 0 and FourWeens is 4. The names count weeks while the texts give days, so OneWeek
 * shows 7 days.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ElnoLix.Utilities.Enums
{
    public enum Frequencies
    {
        [Display(Name = "1 day")]
        [Description("1 day")]
        OneDay,

        [Display(Name = "7 days")]
        [Description("7 days")]
        OneWeek,

        [Display(Name = "14 days")]
        [Description("14 days")]
        TwoWeeks,

        [Display(Name = "21 days")]
        [Description("21 days")]
        ThreeWeeks,

        [Display(Name = "28 days")]
        [Description("28 days")]
        FourWeens,
    }
}
