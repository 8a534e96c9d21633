/*
 * Holds the configured content for one CustomNotificationEmailType, with separate text for system
 * administrators and for the HUB display, a description, and flags for sending to PW and
 * displaying on HUB.
 */
using System;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.DL.Entities
{
    public class EmailNotification
    {
        public int Id { get; set; }
        public CustomNotificationEmailType NotificationType { get; set; }
        public string Content { get; set; }
        public string SysAdminContent { get; set; }
        public string HUBContent { get; set; }
        public bool SendToPW { get; set; }
        public bool DisplayOnHUB { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public string Description { get; set; }
    }
}
