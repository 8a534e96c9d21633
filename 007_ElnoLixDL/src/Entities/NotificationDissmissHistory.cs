/*
 * Records that a user profile dismissed a notification, with the time the record was created.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class NotificationDissmissHistory
    {
        public int Id { get; set; }
        public int NotificationId { get; set; }
        public Guid UserProfileId { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
