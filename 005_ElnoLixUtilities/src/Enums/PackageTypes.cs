using System.ComponentModel.DataAnnotations; 
namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Only Basic and the Plus packages and IPFreely have Display names. Basic is shown as
    /// "Starter". The other members have no label attribute.
    /// </summary>
    public enum PackageTypes
    {
        [Display(Name = "Starter")]
        Basic = 1,
        Professional = 2,
        Enterprise = 3,
        /// <summary>
        /// Values are explicit from 1 to 12, so reordering members does not change stored numbers.
        /// </summary>
        Custom = 4,
        NHS = 5,
        Education = 6,
        Charity = 7,
        [Display(Name = "NHS Plus")]
        NHSPlus = 8,
        [Display(Name = "Education Plus")]
        EducationPlus = 9,
        [Display(Name = "Charity Plus")]
        CharityPlus = 10,
        [Display(Name = "IP Freely")]
        IPFreely = 11,
        Standard = 12
    }
}
