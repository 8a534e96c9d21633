/*
 * Flattens one post item into a single row of scalar fields: account, pricing, cost-of-goods,
 * margins, page counts, dates, routing codes, status and workflow text. It keeps its batch both as
 * PostBatchId and as the PostBatch entity. Most columns share names and types with
 * PostItemBigQueryModel. This model adds the item and batch keys, the batch entity, an enum copy
 * of the destination code, an attachment count, a user hash and PageCount. It lacks that model's
 * sender, fail fee, batch and handover dates.
 */
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using System;

namespace ElnoLix.BL.Model
{
    public class PostItemBigQueryInnerModel
    {
        /// <summary>
        /// The batch is kept twice: as an int key and as the entity, which gives access to batch
        /// fields.
        /// </summary>
        public int PostBatchId { get; set; }
        public PostBatch PostBatch { get; set; }
        /// <summary>
        /// Nullable enum form of the destination code. The string DestinationCode below is a
        /// separate member, and nothing in this class keeps the two in step.
        /// </summary>
        public DestinationCode? DestinationCodeAsEnum { get; set; }

        #region PostItem Properties

        public int PostItemId { get; set; }
        public int AttachmentsCount { get; set; }
        public string AccountNumber { get; set; }
        public string UserHash { get; set; }
        /// <summary>
        /// Non-nullable decimals such as this read as 0 when unset, so 0 cannot be told apart from
        /// "missing". The COGS and margin members further down are nullable and can make that
        /// distinction.
        /// </summary>
        public decimal AmountWithVAT { get; set; }
        public bool BreTag { get; set; }
        public string Postage { get; set; }
        public decimal Cost { get; set; }
        /// <summary>
        /// Each event date here is nullable, so a row can carry no value for it.
        /// </summary>
        public DateTime? CreatedDate { get; set; }
        public string CustomOuterName { get; set; }
        public bool CustomStock { get; set; }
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
        /// Held as a string, unlike the Guid user ids used in other models here.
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
        /// <summary>
        /// Applied triggers and actions are single strings, not lists.
        /// </summary>
        public string WorkflowAppliedTriggers { get; set; }
        public string WorkflowAppliedActions { get; set; }
        public bool AttachmentsAdded { get; set; }
        public string PrintFormat { get; set; }
        public string BatchId { get; set; }
        public decimal HandlingCharge { get; set; }
        public bool DreTag { get; set; }
        /// <summary>
        /// Cost-of-goods parts and COGS_Total are separate fields. Nothing here derives the total
        /// from the parts, so each one is set directly.
        /// </summary>
        public decimal? COGS_Paper { get; set; }
        public decimal? COGS_Print { get; set; }
        public decimal? COGS_Envelope { get; set; }
        public decimal? COGS_BRE { get; set; }
        public decimal? COGS_DRE { get; set; }
        public decimal? COGS_Postage { get; set; }
        public decimal? COGS_Total { get; set; }
        /// <summary>
        /// Margin amount and percent are stored independently; neither is computed from Cost or
        /// COGS_Total in this class.
        /// </summary>
        public decimal? MarginAmount { get; set; }
        public decimal? MarginPercent { get; set; }
        public string AccountName { get; set; }
        public string AccountOwner { get; set; }
        public string AccountType { get; set; }
        public string PlanName { get; set; }
        public decimal PlanAmount { get; set; }
        /// <summary>
        /// Extracted custom data is flattened into one string.
        /// </summary>
        public string ExtractedCustomData { get; set; }
        /// <summary>
        /// A third nullable page count beside OriginalPageCount and FinalPageCount.
        /// </summary>
        public int? PageCount { get; set; }
        #endregion
    }

}
