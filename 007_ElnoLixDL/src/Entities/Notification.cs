/*
 * Describes a notice with a title and description, a start and expiry date, a dismissable flag, a
 * type id and an optional user profile key.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class Notification
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool Dismissable { get; set; }
        public int NotificationTypeId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime ExpiryDate { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid? UserProfileId { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
