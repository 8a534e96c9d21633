/*
 * Names four delivery methods, each with identical Description and Display text for showing to
 * users.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no member.
    /// </summary>
    public enum DeliveryTypes
    {
        [Description("1st Class"), Display(Name = "1st Class")]
        FirstClass = 1,
        [Description("2nd Class"), Display(Name = "2nd Class")]
        SecondClass = 2,
        [Description("Print"), Display(Name = "Print")]
        Print = 3,
        [Description("Data centre"), Display(Name = "Data centre")]
        DataCenter = 4
    }
}
