/*
 * Entity for a user keyed by Guid: it belongs to an Organization by OrganizationId and may point
 * to a Permission and a default PostBox through nullable keys. It also holds contact details, the
 * client seen at login, the business-purposes agreement and notification settings. Nullable Guid
 * and date fields may stay empty, and the virtual navigations let EF load related rows on demand.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ElnoLix.DL.Entities
{
    public class UserProfile
    {
        public Guid Id { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int OrganizationId { get; set; }
        public virtual Organization Organization { get; set; }
        public int AspRoleId { get; set; }
        public int UserStatusId { get; set; }
        public Guid? SuperUserId { get; set; }
        public Guid? ParentProfileId { get; set; }
        public Guid? InternalId { get; set; }
        public Guid? PictureId { get; set; }
        public int? PermissionId { get; set; }
        public virtual Permission Permission { get; set; }
        public Guid? DefaultPostboxId { get; set; }
        /// <summary>
        /// Makes DefaultPostboxId the key of DefaultPostbox; being a nullable Guid, the link is
        /// optional, so a profile may have no default post box.
        /// </summary>
        [ForeignKey("DefaultPostboxId")]
        public virtual PostBox DefaultPostbox { get; set; }
        public string Department { get; set; }
        public string CostCenter { get; set; }
        public string MobilePhone { get; set; }
        public string OfficePhone { get; set; }
        public string OperatingSystem { get; set; }
        public string IpAddress { get; set; }
        public string Browser { get; set; }
        public DateTime? LastLoginDate { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool HasAgreedOnBusinessPurposesOnly { get; set; }
        public DateTime? HasAgreedOnBusinessPurposesOnlyDate { get; set; }
        public bool HideSplitInfoModal { get; set; }
        public DateTime? LastCaseHandlerNotificationSent { get; set; }
        public virtual NotificationConditions NotificationConditions { get; set; }
        public int? TitleId { get; set; }
        public string Position { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
