using System;

namespace ElnoLix.BL.Model
{
    /// <summary>
    /// Group of items uploaded together with the print, class and split options they share.
    /// </summary>
    public class PostBatchModel
    {
        public int Id { get; set; }

        /// <summary>
        /// The user that post this document
        /// </summary>
        public Guid PostedByUserProfileId { get; set; }

        /// <summary>
        /// The postbox that this postBatch belongs to. It is nullable, since it won't be used for the items sent with
        /// destinations Driver or PostRoom
        /// </summary>
        public Guid? PostBoxId { get; set; }

        /// <summary>
        /// The user that post this document
        /// </summary>
        public virtual UserProfileModel UserProfile
        {
            get; set;
        }

        /// <summary>
        /// Posted Date
        /// </summary>
        public DateTime SubmittedDate { get; set; }

        /// <summary>
        /// Number of pages the original document had
        /// </summary>
        public int SplitPageCount { get; set; }

        ///<summary>The document submission request this PostBatch belongs to </summary>
        public int? DocumentSubmissionId { get; set; }

        public decimal Cost { get; set; }

        public int DocumentTypeId { get; set; }

        /// <summary>
        /// Simplex and duplex are separate flags, as are first and second class and mono and
        /// colour; code reading them should expect one of each pair set.
        /// </summary>
        public bool IsSimplex { get; set; }

        public bool IsDuplex { get; set; }

        public bool IsFirstClass { get; set; }

        public bool IsSecondClass { get; set; }

        public bool IsMono { get; set; }

        public bool IsColour { get; set; }

        /// <summary>
        /// A batch is split either by page count (SplitPageCount) or by Keyword.
        /// </summary>
        public bool IsSplittedByPage { get; set; }

        public bool IsSplittedByKeyword { get; set; }

        public Guid BatchIdFromClient { get; set; }

        public string Keyword { get; set; }

        /// <summary>
        /// The X, Y, Width and Height fields give the page area used by the batch; each is null
        /// when not used.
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
        /// Identifier of the uploaded file the batch was split from.
        /// </summary>
        public string OriginalFileId { get; set; }

        /// <summary>
        /// We need it to show at least 9 pages for digital(per day) if a duplicate batch uploaded
        /// </summary>
        public string UniquenessHash { get; set; }

        /// <summary>
        /// Marks batches sent as EasyMailer; the same flag is on the items.
        /// </summary>
        public bool IsEasyMailer { get; set; }
    }
}
