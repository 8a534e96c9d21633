/*
 * Holds the fields shared by post items: references, status, batching, pricing parts, weight and
 * envelope, page counts, address and sort codes, destination, flags for fast tracking and inserts,
 * and the dates from drop-off and recall to handover and delivery. Derived classes supply the
 * batch they belong to through the abstract PostItemPostBatch; PostItem returns its PostBatch.
 * Child collections hold batch links, document rules, extracted data and attachments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.DL.Entities
{
    public abstract class PostItemBase
    {
        public int Id { get; set; }
        public string UniqueNumberReference { get; set; }
        public string UniqueDocumentReference { get; set; }
        /// <summary>
        /// StatusId is required while BatchStatusId and BatchedDate are nullable, so an item can
        /// have a status with no batch set.
        /// </summary>
        public int StatusId { get; set; }
        public int? BatchStatusId { get; set; }
        public DateTime? BatchedDate { get; set; }
        public int? CurrentBatchId { get; set; }
        /// <summary>
        /// ForeignKey ties the Batch navigation to CurrentBatchId, so a null key leaves it empty.
        /// </summary>
        [ForeignKey("CurrentBatchId")]
        public virtual Batch Batch { get; set; }
        public string PDFId { get; set; }
        public bool? PdfUpdated { get; set; }
        /// <summary>
        /// Cost and AmountWithVAT sit beside the postage, print, enclosure and fast-track price
        /// parts; the class does not add them up, and FailDocumentFee alone among the prices is
        /// nullable.
        /// </summary>
        public decimal Cost { get; set; }
        public decimal AmountWithVAT { get; set; }
        public decimal PostagePrice { get; set; }
        public decimal PrintPrice { get; set; }
        public decimal EnclosurePrice { get; set; }
        public decimal FastTrackPrice { get; set; }
        public decimal? FailDocumentFee { get; set; }
        public decimal Weight { get; set; }
        public string Envelope { get; set; }
        /// <summary>
        /// Both page counts are nullable; OriginalPageCount is kept apart from PageCount so the two
        /// can differ.
        /// </summary>
        public int? PageCount { get; set; }
        public int? OriginalPageCount { get; set; }
        public string Recipient { get; set; }
        public string PostCode { get; set; }
        public string InCode { get; set; }
        public string OutCode { get; set; }
        public string SSCResidue { get; set; }
        public string SSCDirect { get; set; }
        public DestinationCode? DestinationCode { get; set; }
        public string Reference { get; set; }
        public string Tag { get; set; }
        public string Error { get; set; }
        public int? DocumentErrorTypeId { get; set; }
        public string InvoiceRef { get; set; }
        public bool IsFastTracked { get; set; }
        public bool BreTag { get; set; }
        public bool HasDRE { get; set; }
        public bool OfflineInsertTag { get; set; }
        public string InsertTypeCode { get; set; }
        public string CustomOuterName { get; set; }
        public bool CustomStock { get; set; }
        public DateTime? EstDelivery { get; set; }
        public DateTime? PostRoomDropOff { get; set; }
        public int? PostTrayWaitingTimeMin { get; set; }
        public Guid? RecalledByUserProfileId { get; set; }
        /// <summary>
        /// ForeignKey links this navigation to the nullable RecalledByUserProfileId, so it is empty
        /// whenever that key is null.
        /// </summary>
        [ForeignKey("RecalledByUserProfileId")]
        public virtual UserProfile RecalledByUserProfile { get; set; }
        public DateTime? ReCallDate { get; set; }
        public DateTime? ReturnDate { get; set; }
        public DateTime? RoyalMailHandoverDate { get; set; }
        public DateTime? ClearSendCertifiedDate { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public virtual ShareDetails ShateDetails { get; set; }
        public virtual ICollection<PostItemBatch> PostItemBatches { get; set; }
        public virtual ICollection<DocumentRule> DocumentRules { get; set; }
        public virtual ICollection<PostItemExtractedData> ExtractedData { get; set; }
        public virtual ICollection<PostItemAttachment> Attachments { get; set; }
        public abstract PostBatchBase PostItemPostBatch { get; }
    }
}
