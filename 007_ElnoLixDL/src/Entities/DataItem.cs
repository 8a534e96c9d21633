/*
 * Stored item with a URN, a PDF id and its original file name, plus optional links to a post item,
 * batch and submission. It also holds the poster, type, match-and-merge enums, share details and a
 * creation time. On insert, SaveChanges fills an empty URN and an unset CreatedDate.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.DL.Entities
{
    public class DataItem
    {
        public int Id { get; set; }
        public string URN { get; set; }
        public string PDFId { get; set; }
        public string OriginalFileName { get; set; }
        public int? PostItemId { get; set; }
        public int? PostBatchId { get; set; }
        public virtual PostBatch PostBatch { get; set; }
        public int? DocumentSubmissionId { get; set; }
        public virtual DocumentSubmission DocumentSubmission { get; set; }
        public Guid PostedByUserProfileId { get; set; }
        /// <summary>
        /// The poster's Guid is non-nullable, so every item has a poster.
        /// </summary>
        [ForeignKey("PostedByUserProfileId")]
        public virtual UserProfile PostedByUserProfile { get; set; }
        public DataItemTypes DataItemType { get; set; }
        public MatchAndMergeTypes MatchAndMergeType { get; set; }
        public MatchAndMergeStatuses MatchAndMergeStatus { get; set; }
        public virtual ShareDetails ShateDetails { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
