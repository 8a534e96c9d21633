using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// The values 1 to 5 map to 7, 14, 21, 28 and 30 days. The number is not the day count, so use
    /// the label or a mapping to get days.
    /// </summary>
    public enum PaymentTerms
    {
        [Display(Name = "7 days")]
        [Description("7 days")]
        OneWeek = 1,

        [Display(Name = "14 days")]
        [Description("14 days")]
        TwoWeeks = 2,

        [Display(Name = "21 days")]
        [Description("21 days")]
        ThreeWeeks = 3,

        [Display(Name = "28 days")]
        [Description("28 days")]
        FourWeens = 4,

        /// <summary>
        /// This member is 30 days, not 35, so the steps are not all 7 days apart.
        /// </summary>
        [Display(Name = "30 days")]
        [Description("30 days")]
        ThirtyDays = 5,

        [Display(Name = "Monthly")]
        [Description("Monthly")]
        Monthly = 6
    }
}
