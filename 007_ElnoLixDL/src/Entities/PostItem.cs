/*
 * A live post item, adding batch, production, address and Mailmark fields to PostItemBase, and
 * answering the base's PostItemPostBatch with its own PostBatch.
 */
using System;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.DL.Entities
{
    public class PostItem : PostItemBase
    {
        public int PostBatchId { get; set; }
        public virtual PostBatch PostBatch { get; set; }
        public int? ProductionStatusId { get; set; }
        public int? CurrentCogsId { get; set; }
        public string Address { get; set; }
        public string MailmarkItemId { get; set; }
        public string DeliveryPointSuffix { get; set; }
        // Stored, so that queries (the mappings' projections) can read it; always false.
        public bool Archived { get => false; private set { } }
        public override PostBatchBase PostItemPostBatch => PostBatch;

        /// <summary>
        /// ItemStatus reuses PostStatusTypes numbers: Completed equals Posted, Error equals Error,
        /// ExternalError equals Failed.
        /// </summary>
        public enum ItemStatus
        {
            Completed = (int)PostStatusTypes.Posted,
            Error = (int)PostStatusTypes.Error,
            ExternalError = (int)PostStatusTypes.Failed
        }
        public decimal EnvelopePrice { get; set; }
        public double? FileSize { get; set; }
        public double? DeliveryPointSuffixScore { get; set; }
        public DateTime? UploadToOpusTime { get; set; }
        public int? DataItemId { get; set; }
        public int? RoyalMailManifestBatchId { get; set; }
    }
}
