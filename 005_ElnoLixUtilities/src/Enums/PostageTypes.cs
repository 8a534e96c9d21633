/*
 * Postage classes numbered 1 to 4, each with the same Display and Description text, so FirstClass
 * is 1 and the default value 0 matches none.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ElnoLix.Utilities.Enums
{
    public enum PostageTypes
    {
        [Display(Name = "1st Class")]
        [Description("1st Class")]
        FirstClass = 1,

        [Display(Name = "2nd Class")]
        [Description("2nd Class")]
        SecondClass = 2,

        [Display(Name = "Priority")]
        [Description("Priority")]
        Priority = 3,

        [Display(Name = "Eco")]
        [Description("Eco")]
        Eco = 4
    }
}
