/*
 * Lists the chargeable goods and postage items, each with a Display name for presentation; values
 * run without gaps from 1 to 29, so numeric order follows the listing.
 */
using System.ComponentModel.DataAnnotations;
namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Unlike DeliveryTypes, members carry only Display names, and since numbering starts at 1 the
    /// default value 0 matches no member.
    /// </summary>
    public enum GoodsTypes
    {
        /// <summary>
        /// Paper stock and printing items come first, followed by envelopes and the DRE and BRE
        /// items.
        /// </summary>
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
        /// From here the postage bands are grouped by service and destination (1st Class, 2nd
        /// Class, EUR, then RoW), each ordered by rising weight within its group.
        /// </summary>
        [Display(Name = "1st Class 0-100g")]
        FirstClass0To100g = 10,
        [Display(Name = "1st Class LL 0-100g")]
        FirstClassLL0To100g = 11,
        [Display(Name = "1st Class LL 101-250g")]
        FirstClassLL101To250g = 12,
        [Display(Name = "1st Class LL 251 - 500g")]
        FirstClassLL251To500g = 13,
        [Display(Name = "1st Class LL 501 - 750g")]
        FirstClassLL501To750g = 14,
        [Display(Name = "2nd Class 0-100g")]
        SecondClass0To100g = 15,
        [Display(Name = "2nd Class LL 0-100g")]
        SecondClassLL0To100g = 16,
        [Display(Name = "2nd Class LL 101-250g")]
        SecondClassLL101To250g = 17,
        [Display(Name = "2nd Class LL 251 - 500g")]
        SecondClassLL251To500g = 18,
        [Display(Name = "2nd Class LL 501 - 750g")]
        SecondClassLL501To750g = 19,
        /// <summary>
        /// The EUR and RoW groups begin with a 0-20g band, where the two domestic classes begin at
        /// 0-100g.
        /// </summary>
        [Display(Name = "EUR 0-20g")]
        EUR020g = 20,
        [Display(Name = "EUR 21-100g")]
        EUR21To100g = 21,
        [Display(Name = "EUR LL 100-260g")]
        EURLL100To260g = 22,
        [Display(Name = "EUR LL 260 - 500g")]
        EURLL260To500g = 23,
        [Display(Name = "EUR LL 500- 760g")]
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
        RoWLL500To760g = 29
    }
}
