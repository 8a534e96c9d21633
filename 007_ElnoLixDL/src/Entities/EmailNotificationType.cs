/*
 * Associates a CustomNotificationEmailType value with the collection of EmailNotificationField
 * entries listed for it.
 */
using System.Collections.Generic;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.DL.Entities
{
    public class EmailNotificationType
    {
        public int Id { get; set; }
        public CustomNotificationEmailType Type { get; set; }
        public virtual ICollection<EmailNotificationField> EmailNotificationFields { get; set; }
    }
}
