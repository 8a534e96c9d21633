/*
 * Flat view of one inbound post item, combining its identity, document file names, read state and
 * reader, cost and payment, sharing state and sender.
 */
using System;

namespace ElnoLix.CommonModels.Models
{
    public class InboundPostItemDetails 
    {
        public int Id { get; set; }
        /// <summary>
        /// OrganizationId, InboundPostItemShareId and OrganizationLocationId are nullable, so an
        /// item may lack any of these links.
        /// </summary>
        public int? OrganizationId { get; set; }
        public string UniqueNumberReference { get; set; }
        public int NumberOfPages { get; set; }
        public string ShortDescription { get; set; }
        public string Notes { get; set; }
        public string DocumentFileName { get; set; }
        public string OriginalFileName { get; set; }
        public bool IsRead { get; set; }
        public DateTime CreatedDate { get; set; }
        /// <summary>
        /// ReadDateTime and ReadByUserProfileId are nullable and sit beside IsRead, and no code
        /// here keeps the three in step.
        /// </summary>
        public DateTime? ReadDateTime { get; set; }
        public Guid? ReadByUserProfileId { get; set; }
        /// <summary>
        /// Cost and AmountWithVAT are separate values that nothing here derives from each other.
        /// </summary>
        public decimal Cost { get; set; }
        public decimal AmountWithVAT { get; set; }
        public int? InboundPostItemShareId { get; set; }
        public string Reference { get; set; }
        public bool IsPaid { get; set; }
        public string StatusName { get; set; }
        public string ReadByUserFullName { get; set; }
        public string PostLink { get; set; }
        public string SharedWith { get; set; }
        public string Sender { get; set; }
        public bool IsSharedWithSupport { get; set; }
        public DateTime? SharedWithSupportEndDate { get; set; }
        public bool CanShare { get; set; }
        public int? OrganizationLocationId { get; set; }
    }
}
