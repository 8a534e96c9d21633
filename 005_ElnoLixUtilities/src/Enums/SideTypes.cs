/*
 * Values 1 and 2 carry identical text in Description and Display(Name), so either attribute gives
 * the same label.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ElnoLix.Utilities.Enums
{
    public enum SideTypes
    {
        [Description("Single-sided")]
        [Display(Name = "Single-sided")]
        SingleSided = 1,

        [Description("Double-sided")]
        [Display(Name = "Double-sided")]
        DoubleSided = 2,
    }
}
