using System;

namespace ElnoLix.BL.Model.FileProcessing
{
    /// <summary>
    /// Batch data for file processing; it mirrors PostBatchModel but with a required
    /// DocumentSubmissionId.
    /// </summary>
    public class PostBatchParameters
    {
        public int Id { get; set; }

        /// <summary>
        /// Posted Date
        /// </summary>
        public DateTime SubmittedDate { get; set; }

        /// <summary>
        /// The user that post this document
        /// </summary>
        public Guid PostedByUserProfileId { get; set; }

        /// <summary>
        /// The user that post this document
        /// </summary>
        public UserProfileParameters UserProfile
        {
            get; set;
        }

        /// <summary>
        /// Number of pages the original document had
        /// </summary>
        public int SplitPageCount { get; set; }

        public int DocumentTypeId { get; set; }

        ///<summary>The document submission request this PostBatch belongs to </summary>
        public int DocumentSubmissionId { get; set; }

        public bool IsSimplex { get; set; }

        public bool IsDuplex { get; set; }

        public bool IsFirstClass { get; set; }

        public bool IsSecondClass { get; set; }

        public bool IsMono { get; set; }

        public bool IsColour { get; set; }

        public bool IsSplittedByPage { get; set; }

        public bool IsSplittedByKeyword { get; set; }

        public Guid BatchIdFromClient { get; set; }

        public string Keyword { get; set; }

        /// <summary>
        /// X, Y, Width and Height give the optional area used to read the split keyword.
        /// </summary>
        public float? X
        {
            get; set;
        }

        public float? Y
        {
            get; set;
        }

        public float? Width
        {
            get; set;
        }

        public float? Height
        {
            get; set;
        }

        public int? UploadMethod
        {
            get; set;
        }

        public bool HasDRE { get; set; }

        /// <summary>
        /// We need it to show at least 9 pages for digital(per day) if a duplicate batch uploaded
        /// </summary>
        public string UniquenessHash { get; set; }

        public bool IsEasyMailer { get; set; }
    }
}
