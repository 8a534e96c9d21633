/*
 * Lists 39 goods types numbered 1 to 39 without gaps, each labelled only by Display(Name) from
 * DataAnnotations, so code reading DescriptionAttribute finds no label here. Paper, printing and
 * envelope items come first, then weight bands for several postage classes. Names spell a band
 * such as 0To100g that the label writes as "0-100g".
 */
using System.ComponentModel.DataAnnotations;

namespace ElnoLix.Utilities.Enums
{
    public enum TypesOfGoods
    {
        [Display(Name = "Paper (Standard)")]
        PaperStandard = 1,

        [Display(Name = "Paper Custom")]
        PaperCustom = 2,

        [Display(Name = "Printing - Black")]
        PrintingBlack = 3,

        [Display(Name = "Printing - Colour")]
        PrintingColour = 4,

        [Display(Name = "Black Click")]
        BlackClick = 5,

        [Display(Name = "C5 Envelope")]
        C5Envelope = 6,
        
        [Display(Name = "C4 Envelope")]
        C4Envelope = 7,

        [Display(Name = "DRE")]
        DRE = 8,

        [Display(Name = "BRE")]
        BRE = 9,

        /// <summary>
        /// Each postage class from here has one plain band then LL bands by weight; 1st Class, for
        /// example, is 10 for 0-100g, then 11 to 14 for LL 0-100g up to LL 501-750g.
        /// </summary>
        [Display(Name = "1st Class 0-100g")]
        FirstClass0To100g = 10,

        [Display(Name = "1st Class LL 0-100g")]
        FirstClassLL0To100g = 11,

        [Display(Name = "1st Class LL 101-250g")]
        FirstClassLL101To250g = 12,

        [Display(Name = "1st Class LL 251-500g")]
        FirstClassLL251To500g = 13,

        [Display(Name = "1st Class LL 501-750g")]
        FirstClassLL501To750g = 14,

        [Display(Name = "2nd Class 0-100g")]
        SecondClass0To100g = 15,

        [Display(Name = "2nd Class LL 0-100g")]
        SecondClassLL0To100g = 16,

        [Display(Name = "2nd Class LL 101-250g")]
        SecondClassLL101To250g = 17,

        [Display(Name = "2nd Class LL 251-500g")]
        SecondClassLL251To500g = 18,

        [Display(Name = "2nd Class LL 501-750g")]
        SecondClassLL501To750g = 19,

        /// <summary>
        /// EUR and RoW use other limits than the 1st and 2nd Class bands: 0-20g and 21-100g, then
        /// LL 100-260g, 260-500g and 500-760g.
        /// </summary>
        [Display(Name = "EUR 0-20g")]
        EUR020g = 20,

        [Display(Name = "EUR 21-100g")]
        EUR21To100g = 21,

        [Display(Name = "EUR LL 100-260g")]
        EURLL100To260g = 22,

        [Display(Name = "EUR LL 260-500g")]
        EURLL260To500g = 23,

        [Display(Name = "EUR LL 500-760g")]
        EURLL500To760g = 24,

        [Display(Name = "RoW 0-20g")]
        RoW0To20g = 25,

        [Display(Name = "RoW 21-100g")]
        RoW21To100g = 26,

        [Display(Name = "RoW LL 100-260g")]
        RoWLL100To260g = 27,

        [Display(Name = "RoW LL 260-500g")]
        RoWLL260To500g = 28,

        [Display(Name = "RoW LL 500- 760g")]
        RoWLL500To760g = 29,

        /// <summary>
        /// Priority (30 to 34) and Eco (35 to 39) repeat the 1st Class pattern of one plain 0-100g
        /// band and four LL bands up to 501-750g.
        /// </summary>
        [Display(Name = "Priority 0-100g")]
        PriorityClass0To100g = 30,

        [Display(Name = "Priority LL 0-100g")]
        PriorityClassLL0To100g = 31,

        [Display(Name = "Priority LL 101-250g")]
        PriorityClassLL101To250g = 32,

        [Display(Name = "Priority LL 251-500g")]
        PriorityClassLL251To500g = 33,

        [Display(Name = "Priority LL 501-750g")]
        PriorityClassLL501To750g = 34,

        [Display(Name = "Eco 0-100g")]
        EcoClass0To100g = 35,

        [Display(Name = "Eco LL 0-100g")]
        EcoClassLL0To100g = 36,

        [Display(Name = "Eco LL 101-250g")]
        EcoClassLL101To250g = 37,

        [Display(Name = "Eco LL 251-500g")]
        EcoClassLL251To500g = 38,

        /// <summary>
        /// The trailing comma after 39, the highest value, lets a new member follow without editing
        /// this line.
        /// </summary>
        [Display(Name = "Eco LL 501-750g")]
        EcoClassLL501To750g = 39,
    }
}
