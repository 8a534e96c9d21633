/*
 * Lists nine split types numbered 1 to 9 with no gaps, each labelled twice with the same text,
 * once as Description and once as Display(Name), so both attribute readers agree. A changed label
 * must be edited in both attributes.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ElnoLix.Utilities.Enums
{
    public enum SplitTypes
    {
        [Description("No split needed, they are separate letters")]
        [Display(Name = "No split needed, they are separate letters")]
        NoSplit = 1,

        [Description("Split by page")]
        [Display(Name = "Split by page")]
        Page = 2,

        [Description("Split by keyword")]
        [Display(Name = "Split by keyword")]
        Keyword = 3,

        [Description("Merge")]
        [Display(Name = "Merge")]
        Merge = 4,

        /// <summary>
        /// The label "Email to Letter" differs from the member name EmailAndLetter.
        /// </summary>
        [Description("Email to Letter")]
        [Display(Name = "Email to Letter")]
        EmailAndLetter = 5,

        [Description("Email")]
        [Display(Name = "Email")]
        Email = 6,

        [Description("SMS")]
        [Display(Name = "SMS")]
        SMS = 7,

        [Description("Merge and email")]
        [Display(Name = "Merge and email")]
        MergeAndEmail = 8,

        [Description("Split by dynamic barcode")]
        [Display(Name = "Split by dynamic barcode")]
        DynamicBarcode = 9
    }
}
