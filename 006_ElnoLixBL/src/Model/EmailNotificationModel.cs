/*
 * Holds one notification type's description and email content, a separate sysadmin content, a
 * SendToPW flag, and HUB content together with its DisplayOnHUB flag.
 */
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Model
{
    public class EmailNotificationModel
    {
        public int Id { get; set; }
        public CustomNotificationEmailType NotificationType { get; set; }
        public string Description { get; set; }
        public string Content { get; set; }
        public string SysAdminContent { get; set; }
        
        public bool SendToPW { get; set; }

        public string HUBContent { get; set; }
        public bool DisplayOnHUB { get; set; }
    }
}
