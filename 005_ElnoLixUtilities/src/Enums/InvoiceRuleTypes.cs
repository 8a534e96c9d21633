/*
 * Lists what an invoice rule can test, numbered 1 to 9, with matching Display and Description
 * texts. PBID at 5 and Tag at 8 are separate values.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ElnoLix.Utilities.Enums
{
    public enum InvoiceRuleTypes
    {        
        [Display(Name = "Template ID")]
        [Description("Template ID")]
        TemplateID = 1,
        /// <summary>
        /// The label allows a match on the whole original file name or only a part of it.
        /// </summary>
        [Display(Name = "Original file name(or part of it)")]
        [Description("Original file name(or part of it)")]
        FileName = 2,       
        [Display(Name = "Sender name")]
        [Description("Sender name")]
        Sender = 3,
        [Display(Name = "Recipient")]
        [Description("Recipient")]
        Recipient = 4,       
        [Display(Name = "PBID")]
        [Description("PBID")]
        PBID = 5,
        /// <summary>
        /// ReferenceHash at 6 and ReferenceValue at 7 are distinct choices.
        /// </summary>
        [Display(Name = "Reference hash")]
        [Description("Reference hash")]
        ReferenceHash = 6,
        [Display(Name = "Reference value")]
        [Description("Reference value")]
        ReferenceValue = 7,
        [Display(Name = "Tag")]
        [Description("Tag")]
        Tag = 8,
        [Display(Name = "User")]
        [Description("User")]
        User = 9
    }
}
