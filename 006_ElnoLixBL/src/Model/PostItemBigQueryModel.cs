/*
 * Holds one post item as a flat row of scalar values: account and sender, a VAT-inclusive amount,
 * price parts, cost-of-goods and margin figures, routing codes, page counts, status, workflow text
 * and several event dates. It holds no entity references. Compared with PostItemBigQueryInnerModel
 * it adds Sender, FailDocumentFee, the batch date and code, and the certification and handover
 * dates. It drops that model's keys, batch entity, enum destination, attachment count, user hash
 * and PageCount.
 */
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using System;

namespace ElnoLix.BL.Model
{
    public class PostItemBigQueryModel
    {
        public string AccountNumber { get; set; }
        /// <summary>
        /// Sender is a single string here. PostTableCSVModel, by contrast, builds its Sender from
        /// first and last names.
        /// </summary>
        public string Sender { get; set; }

        /// <summary>
        /// Non-nullable, so an unset amount reads as 0.
        /// </summary>
        public decimal AmountWithVAT { get; set; }

        public bool BreTag { get; set; }
        public string Postage { get; set; }


     
        /// <summary>
        /// Cost sits beside separate postage, print, enclosure, fast-track and handling values. No
        /// member here sums them, so each is set directly.
        /// </summary>
        public decimal Cost { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string CustomOuterName { get; set; }
        public bool CustomStock { get; set; }
        /// <summary>
        /// Only the string form of the destination code is kept here; the inner model also has an
        /// enum copy.
        /// </summary>
        public string DestinationCode { get; set; }
        public int? DocumentErrorTypeId { get; set; }
        public decimal EnclosurePrice { get; set; }
        public string Envelope { get; set; }
        public string Error { get; set; }
        public DateTime? EstDelivery { get; set; }
        public decimal FastTrackPrice { get; set; }
        public int? FinalPageCount { get; set; }
        public string InCode { get; set; }
        public string InsertTypeCode { get; set; }
        public string InvoiceRef { get; set; }
        public bool IsFastTracked { get; set; }
        public bool IsTeamBox { get; set; }
        public bool OffelineInsertTag { get; set; }
        public int? OriginalPageCount { get; set; }
        public string OutCode { get; set; }
        public string PDFId { get; set; }
        public decimal PostagePrice { get; set; }
        public string PostCode { get; set; }
        public DateTime? PostRoomDropOff { get; set; }
        public int? PostTrayWaitingTimeMin { get; set; }
        public string Print { get; set; }
        public decimal PrintPrice { get; set; }
        public DateTime? ReCallDate { get; set; }
        /// <summary>
        /// Held as a string, not a Guid.
        /// </summary>
        public string RecalledByUserProfileId { get; set; }
        public string Recipient { get; set; }
        public string Reference { get; set; }
        public DateTime? ReturnDate { get; set; }
        public string UploadMethod { get; set; }
        public DateTime? ShareEndTime { get; set; }
        public string SplitType { get; set; }
        public string SSCDirect { get; set; }
        public string SSCResidue { get; set; }
        public string Status { get; set; }
        public string Tag { get; set; }
        public string UniqueNumberReference { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public decimal Weight { get; set; }
        public string WorkflowAppliedTriggers { get; set; }
        public string WorkflowAppliedActions { get; set; }
        public bool AttachmentsAdded { get; set; }
        public string PrintFormat { get; set; }
        public string BatchId { get; set; }
        public decimal HandlingCharge { get; set; }
        public bool DreTag { get; set; }
        /// <summary>
        /// Nullable, so a missing cost-of-goods figure stays null instead of 0. COGS_Total is set
        /// directly, not computed from these parts.
        /// </summary>
        public decimal? COGS_Paper { get; set; }
        public decimal? COGS_Print { get; set; }
        public decimal? COGS_Envelope { get; set; }
        public decimal? COGS_BRE { get; set; }
        public decimal? COGS_DRE { get; set; }
        public decimal? COGS_Postage { get; set; }
        public decimal? COGS_Total { get; set; }
        /// <summary>
        /// Margin figures are stored as given, not computed from the cost members.
        /// </summary>
        public decimal? MarginAmount { get; set; }
        public decimal? MarginPercent { get; set; }
        public string AccountName { get; set; }
        public string AccountOwner { get; set; }
        public string AccountType { get; set; }
        public string PlanName { get; set; }
        public decimal PlanAmount { get; set; }
        public string ExtractedCustomData { get; set; }
        /// <summary>
        /// Absent from PostItemBigQueryInnerModel, like the four members below it.
        /// </summary>
        public decimal FailDocumentFee { get; set; }

        /// <summary>
        /// Nullable dates for the batching, certification and handover events, next to the batch
        /// code.
        /// </summary>
        public DateTime? BatchedDate { get; set; }
        public string BatchCode { get; set; }
        public DateTime? ClearSendCertifiedDate { get; set; }
        public DateTime? RoyalMailHandoverDate { get; set; }
    }

}
