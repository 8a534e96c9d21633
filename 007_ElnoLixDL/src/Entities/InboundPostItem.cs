/*
 * Models one item of inbound post for an organization, from its document file through reading,
 * sharing, splitting and requests for the original. Optional foreign keys link it to a PostItem or
 * an ArchivedPostItem. Guid keys for the reader, the requester of the original and the completer
 * of the split are each paired with a UserProfile navigation by a ForeignKey attribute; the
 * retriever key has no navigation. Status and split status ids, costs and a page count sit beside
 * nullable timestamps that stay empty until set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace ElnoLix.DL.Entities
{
    public class InboundPostItem
    {
        public int Id { get; set; }
        public string UniqueNumberReference { get; set; }
        /// <summary>
        /// Nullable, so an item may have no organization; the Organization navigation at the end of
        /// the class relates to it.
        /// </summary>
        public int? OrganizationId { get; set; }
        public int StatusId { get; set; }
        public int SplitStatusId { get; set; }
        public bool IsSplitItem { get; set; }
        public bool IsDRE { get; set; }
        public bool IsPaid { get; set; }
        public int? PostItemId { get; set; }
        public virtual PostItem PostItem { get; set; }
        public int? ArchivedPostItemId { get; set; }
        public virtual ArchivedPostItem ArchivedPostItem { get; set; }
        public string DocumentFileName { get; set; }
        public string OriginalFileName { get; set; }
        public int NumberOfPages { get; set; }
        public decimal Cost { get; set; }
        public decimal AmountWithVAT { get; set; }
        public string Reference { get; set; }
        public string Sender { get; set; }
        public string Notes { get; set; }
        public string ShortDescription { get; set; }
        public Guid? ReadByUserProfileId { get; set; }
        public DateTime? ReadDateTime { get; set; }
        public Guid? OriginalRequestedByUserProfileId { get; set; }
        [ForeignKey("OriginalRequestedByUserProfileId")]
        public virtual UserProfile OriginalRequestedByUserProfile { get; set; }
        public DateTime? OriginalRequestedDateTime { get; set; }
        public Guid? OriginalRetrievedByUserProfileId { get; set; }
        public DateTime? OriginalRetrievedDateTime { get; set; }
        public Guid? SplitCompletedByUserProfileId { get; set; }
        [ForeignKey("SplitCompletedByUserProfileId")]
        public virtual UserProfile SplitCompletedByUserProfile { get; set; }
        public DateTime? SplitStartDateTime { get; set; }
        public DateTime? SplitEndDateTime { get; set; }
        public virtual ShareDetails ShareDetails { get; set; }
        public virtual ICollection<DocumentRule> DocumentRules { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        /// <summary>
        /// ForeignKey names ReadByUserProfileId, declared earlier, because this navigation sits
        /// apart from its key and does not follow its name.
        /// </summary>
        [ForeignKey("ReadByUserProfileId")]
        public virtual UserProfile ReadByUserProfile { get; set; }
        public virtual Organization Organization { get; set; }
    }
}
