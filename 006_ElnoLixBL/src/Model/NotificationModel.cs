/*
 * Describes a notification for an organization, optionally tied to one user profile. It has a
 * title, a description, a type id, a dismissable flag, and a start date and expiry date, plus
 * BaseModel fields.
 */
using ElnoLix.DL.Entities;
using System;

namespace ElnoLix.BL.Model
{
    public class NotificationModel : BaseModel
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public bool Dismissable { get; set; }
        public int NotificationTypeId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime ExpiryDate { get; set; }
        public int OrganizationId { get; set; }
        public Organization Organization { get; set; }
        /// <summary>
        /// Nullable, so a notification can carry no user profile.
        /// </summary>
        public Guid? UserProfileId { get; set; }
    }
}
