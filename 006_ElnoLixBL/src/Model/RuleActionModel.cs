/*
 * Describes one action of a document rule, as listed in DocumentRuleParameter.Actions. It is a
 * wide record whose commented field groups cover attachments, text inserts, watermark size,
 * weight, font styling, post tray waiting, custom outer and field names, S3 settings and
 * match-and-merge regions.
 */
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Model
{
    public class RuleActionModel
    {
        public int Id { get; set; }

        public int RuleTypeId { get; set; }

        public DocumentRuleTypeModel DocumentRuleType { get; set; }

        //Attachment
        public AttachmentActionTypes AttachmentAction { get; set; }

        public string AttachmentName { get; set; }

        //Text
        public string Text { get; set; }

        /// <summary>
        /// Page is text here, unlike TriggerConditionModel.Page, which is a nullable int.
        /// </summary>
        public string Page { get; set; }

        public float X { get; set; }

        public float Y { get; set; }

        public string InsertTypeCode { get; set; }

        //Watermark
        public float Width { get; set; }

        public float Height { get; set; }

        //Weight
        public decimal Weight { get; set; }

        public string FontColor { get; set; }

        public int FontSize { get; set; }

        public Alignments FontAlignment { get; set; }

        public string Font { get; set; }

        //PostTrayWating
        public int PostTrayWaitingTimeMin { get; set; }

        // CustomOuter
        public string CustomOuterName { get; set; }

        // CustomField
        public string CustomFieldName { get; set; }

        // AWS
        public string S3BucketAddress { get; set; }

        /// <summary>
        /// Credentials and region are stored on each action, so two rules can point at different
        /// AWS accounts.
        /// </summary>
        public string AWSAccessKey { get; set; }

        public string AWSSecretKey { get; set; }

        public string AWSRegion { get; set; }

        // Match&Merge
        public MatchAndMergeTypes? MatchAndMergeType { get; set; }

        /// <summary>
        /// These four floats give the region used to match a secondary document. The four Identfier
        /// floats below give a second region.
        /// </summary>
        public float SecondoryDocumentMatcherX { get; set; }

        public float SecondoryDocumentMatcherY { get; set; }

        public float SecondoryDocumentMatcherWidth { get; set; }

        public float SecondoryDocumentMatcherHeight { get; set; }

        public float SecondoryDocumentIdentfierX { get; set; }

        public float SecondoryDocumentIdentfierY { get; set; }

        public float SecondoryDocumentIdentfierWidth { get; set; }

        public float SecondoryDocumentIdentfierHeight { get; set; }

        /// <summary>
        /// Each region has its own page, kept as a string like Page above.
        /// </summary>
        public string PageSecondaryDocumentMatcher { get; set; }

        public string PageSecondaryDocumentIdentifier { get; set; }
    }
}
