/*
 * Mutable bag of settings for one rule run against a posted document. It holds zone rectangles,
 * print options, stamp text styling, match-and-merge options, and links to the submission, batch,
 * rule and post item. The constructor sets only five values. Every other property keeps its type
 * default (0, false or null) until a caller assigns it.
 */
namespace ElnoLix.BL.Workflows.Domain
{
    using ElnoLix.DL.Entities;

    public class RuleSettings
    {
        /// <summary>
        /// attachmentName goes into AttachmentPath and filePath into SourcePath, while isColour and
        /// isDuplex go straight to IsColor and IsDuplex.
        /// </summary>
        public RuleSettings(bool isColour, bool isDuplex, string attachmentName, string filePath)
        {
            // Stamp text defaults to size 14, the only starting value that is not a type default.
            this.StampTextSize = 14;
            this.IsColor = isColour;
            this.IsDuplex = isDuplex;
            this.AttachmentPath = attachmentName;
            this.SourcePath = filePath;
        }

        /// <summary>
        /// The white, watch and must zones are each four float values (X, Y, Width and Height),
        /// while the X, Y, Width and Height further down are decimal.
        /// </summary>
        public float PostedDocumentWhiteZoneX { get; set; }
        public float PostedDocumentWhiteZoneY { get; set; }
        public float PostedDocumentWhiteZoneWidth { get; set; }
        public float PostedDocumentWhiteZoneHeight { get; set; }
        public float PostedDocumentWatchZoneX { get; set; }
        public float PostedDocumentWatchZoneY { get; set; }
        public float PostedDocumentWatchZoneWidth { get; set; }
        public float PostedDocumentWatchZoneHeight { get; set; }
        public float PostedDocumentMustZoneX { get; set; }
        public float PostedDocumentMustZoneY { get; set; }
        public float PostedDocumentMustZoneWidth { get; set; }
        public float PostedDocumentMustZoneHeight { get; set; }
        public string AttachmentPath { get; set; }
        public string SourcePath { get; set; }
        public bool IsColor { get; set; }
        public bool IsDuplex { get; set; }
        public string ApplyToPages { get; set; }
        public bool OverlayCover { get; set; }
        public decimal X { get; set; }
        public decimal Y { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public decimal AttachmentWeight { get; set; }
        public string InsertTypeCode { get; set; }
        public string StampText { get; set; }
        public string StampTextFont { get; set; }
        public int StampTextSize { get; set; }
        public string StampTextColor { get; set; }
        public int StampTextAlign { get; set; }
        public int PostTrayWaitingTimeMin { get; set; }
        public string CustomOuterName { get; set; }
        public string CustomFieldName { get; set; }
        public int PostItemId { get; set; }
        /// <summary>
        /// IsAddressLocked and FileName can only be set from code in this assembly.
        /// </summary>
        public bool IsAddressLocked { get; internal set; }
        public string FileName { get; internal set; }
        /// <summary>
        /// The type is nullable, so null means no match-and-merge type has been chosen.
        /// </summary>
        public ElnoLix.Utilities.Enums.MatchAndMergeTypes? MatchAndMergeType { get; set; }
        /// <summary>
        /// Matcher and identifier rectangles for a secondary document, again as float X, Y, Width
        /// and Height, with their pages given as strings.
        /// </summary>
        public float SecondoryDocumentMatcherX { get; set; }
        public float SecondoryDocumentMatcherY { get; set; }
        public float SecondoryDocumentMatcherWidth { get; set; }
        public float SecondoryDocumentMatcherHeight { get; set; }
        public float SecondoryDocumentIdentfierX { get; set; }
        public float SecondoryDocumentIdentfierY { get; set; }
        public float SecondoryDocumentIdentfierWidth { get; set; }
        public float SecondoryDocumentIdentfierHeight { get; set; }
        public string PageSecondaryDocumentMatcher { get; set; }
        public string PageSecondaryDocumentIdentifier { get; set; }

        public BL.Model.DocumentSubmissionModel DocumentSubmission { get; set; }
        public string OriginalFileName { get; set; }
        public int RuleId { get; set; }
        public PostBatch PostBatch { get; set; }
    }
}
