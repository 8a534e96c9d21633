/*
 * Holds the settings shared by a batch of posted items: who posted it, from which post box or
 * document submission, the print and delivery choices, how the source file is split, and an area
 * given by X, Y, Width and Height. PostItem returns a batch of the derived PostBatch type through
 * PostItemBase's abstract PostItemPostBatch property.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ElnoLix.DL.Entities
{
    public abstract class PostBatchBase
    {
        public int Id { get; set; }
        public Guid BatchIdFromClient { get; set; }
        public int? DocumentSubmissionId { get; set; }
        public virtual DocumentSubmission DocumentSubmission { get; set; }
        public Guid? PostBoxId { get; set; }
        public virtual PostBox PostBox { get; set; }
        public Guid PostedByUserProfileId { get; set; }
        [ForeignKey("PostedByUserProfileId")]
        public virtual UserProfile UserProfile { get; set; }
        /// <summary>
        /// Each choice is held as a pair of flags, such as IsFirstClass and IsSecondClass, rather
        /// than one enum, so the class itself does not keep exactly one of a pair true.
        /// </summary>
        public bool IsFirstClass { get; set; }
        public bool IsSecondClass { get; set; }
        public bool IsMono { get; set; }
        public bool IsColour { get; set; }
        public bool IsSimplex { get; set; }
        public bool IsDuplex { get; set; }
        public bool IsEasyMailer { get; set; }
        public bool HasDRE { get; set; }
        public bool IsSplittedByKeyword { get; set; }
        public bool IsSplittedByPage { get; set; }
        public string Keyword { get; set; }
        public int SplitPageCount { get; set; }
        public int? UploadMethod { get; set; }
        public int? DocumentTypeId { get; set; }
        public string OriginalFileId { get; set; }
        public DateTime SubmittedDate { get; set; }
        public string UniquenessHash { get; set; }
        public float? Width { get; set; }
        public float? Height { get; set; }
        public float? X { get; set; }
        public float? Y { get; set; }
    }
}
