/*
 * Holds the parameters of one document rule action, its kind given by RuleTypeId: AWS storage
 * details, stamped text with font and placement, a weight, attachment handling, custom names, an
 * insert code, a post tray wait, and match-and-merge settings that locate a secondary document's
 * identifier and matcher areas.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.DL.Entities
{
    public class RuleAction
    {
        public int Id { get; set; }
        public DateTime CreatedDate { get; set; }
        /// <summary>
        /// ForeignKey points the DocumentRuleType navigation at RuleTypeId, declared further down;
        /// that key is non-nullable, so every action has a type id.
        /// </summary>
        [ForeignKey("RuleTypeId")]
        public virtual DocumentRuleType DocumentRuleType { get; set; }
        public string AWSAccessKey { get; set; }
        public string AWSSecretKey { get; set; }
        public string AWSRegion { get; set; }
        public string S3BucketAddress { get; set; }
        public int RuleTypeId { get; set; }
        public string Page { get; set; }
        public string Text { get; set; }
        public string Font { get; set; }
        public int FontSize { get; set; }
        public string FontColor { get; set; }
        public Alignments FontAlignment { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public decimal Weight { get; set; }
        public AttachmentActionTypes AttachmentAction { get; set; }
        public string AttachmentName { get; set; }
        public string CustomFieldName { get; set; }
        public string CustomOuterName { get; set; }
        public string InsertTypeCode { get; set; }
        public int PostTrayWaitingTimeMin { get; set; }
        public MatchAndMergeTypes? MatchAndMergeType { get; set; }
        public string PageSecondaryDocumentIdentifier { get; set; }
        public string PageSecondaryDocumentMatcher { get; set; }
        /// <summary>
        /// Each area is a separate X, Y, Width and Height float, one set for the identifier and one
        /// for the matcher; the property names keep their own spelling.
        /// </summary>
        public float SecondoryDocumentIdentfierX { get; set; }
        public float SecondoryDocumentIdentfierY { get; set; }
        public float SecondoryDocumentIdentfierWidth { get; set; }
        public float SecondoryDocumentIdentfierHeight { get; set; }
        public float SecondoryDocumentMatcherX { get; set; }
        public float SecondoryDocumentMatcherY { get; set; }
        public float SecondoryDocumentMatcherWidth { get; set; }
        public float SecondoryDocumentMatcherHeight { get; set; }
    }
}
