/*
 * Describes one inbound post item for an organization. It holds file names, page count, status and
 * split status, cost with and without VAT, read and original-request audit values, a
 * support-sharing flag and post link fields. A second, internal class holds the string fields of a
 * tracking event.
 */
using System;

namespace ElnoLix.BL.Model
{
    public class InboundPostItemModel : BaseModel
    {
        public string UniqueNumberReference { get; set; }
        public int OrganizationId { get; set; }
        public virtual OrganizationModel Organization { get; set; }
        public int NumberOfPages { get; set; }
        public string Sender { get; set; }
        public string ShortDescription { get; set; }
        public string Notes { get; set; }
        public string DocumentFileName { get; set; }
        public string OriginalFileName { get; set; }
        public int StatusId { get; set; }
        public int SplitStatusId { get; set; }
        /// <summary>
        /// ReadDateTime and ReadByUserProfileId are both nullable, so an unread item can hold null
        /// in each.
        /// </summary>
        public DateTime? ReadDateTime { get; set; }
        public Guid? ReadByUserProfileId { get; set; }
        public virtual UserProfileModel ReadByUserProfile { get; set; }
        public decimal Cost { get; set; }
        public decimal AmountWithVAT { get; set; }
        public string Reference { get; set; }
        public bool IsPaid { get; set; }
        /// <summary>
        /// IsSplitItem is a flag kept apart from SplitStatusId, which is a raw integer with no enum
        /// applied here.
        /// </summary>
        public bool IsSplitItem { get; set; }
        public string PostLinkUrn { get; set; }
        public string PostLinkAccount { get; set; }
        public DateTime? OriginalRequestedDateTime { get; set; }
        public Guid? OriginalRequestedByUserProfileId { get; set; }
        public virtual UserProfileModel OriginalRequestedByUserProfile { get; set; }
        public bool IsSharedWithSupport { get; set; }
    }

    /// <summary>
    /// Internal record in which every field is a string, so values such as the revenue amount and
    /// the user profile id are kept as text.
    /// </summary>
    class GoogleTracking
    {
        public string LoginStatus { get; set; }
        public string UserProfileId { get; set; }
        public string AccountNumber { get; set; }
        public string PackageType { get; set; }
        public string NewPackageType { get; set; }
        public string EventType { get; set; }
        public string URN { get; set; }
        public string RevenueAmount { get; set; }
        public string TransactionId { get; set; }
        public string FormType { get; set; }
        public string IndustryType { get; set; }
        public string OrganizationType { get; set; }
        public string OrganizationName { get; set; }
    }
}
