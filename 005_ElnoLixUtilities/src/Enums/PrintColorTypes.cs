/*
 * Mono is 1 and shows as Black; Color is 2 and shows as Colour.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ElnoLix.Utilities.Enums
{
    public enum PrintColorTypes
    {
        [Display(Name = "Black")]
        [Description("Black")]
        Mono = 1,

        [Display(Name = "Colour")]
        [Description("Colour")]
        Color = 2
    }
}
