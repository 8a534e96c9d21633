/*
 * Nine trigger types numbered 1 to 9, each with a Description label.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum TriggerTypes
    {
        [Description("PBID")]
        PBID = 1,

        [Description("Original filename")]
        OriginalFilename = 2,

        [Description("Date submitted")]
        DateSubmitted = 3,

        [Description("Time submitted")]
        TimeSubmitted = 4,

        [Description("PDF metadata(Title)")]
        PDFMetadataTitle = 5,

        [Description("PDF metadata(Subject)")]
        PDFMetadataSubject = 6,

        [Description("PDF metadata(Author)")]
        PDFMetadataAuthor = 7,

        /// <summary>
        /// The label adds "(at coordinates)", which the member name leaves out.
        /// </summary>
        [Description("Look for specific text(at coordinates)")]
        LookForSpecificText = 8,

        /// <summary>
        /// Value 9 has the label of OriginalFilename with "Receive" put in front.
        /// </summary>
        [Description("Receive Original filename")]
        ReceiveOriginalFilename = 9,
    }
}
