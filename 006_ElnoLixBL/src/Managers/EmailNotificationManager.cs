/*
 * Reads and edits stored email notification templates through the inherited DbContext and Mapper,
 * and returns mapped EmailNotificationModel and EmailNotificationFieldModel objects instead of
 * entities. Lookups by id or type return null when nothing matches. The update path reports
 * success as a bool after logging any exception, so callers check results rather than catch.
 */
namespace ElnoLix.BL.Managers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DL.Entities;
    using Loggers;
    using Model;
    using ElnoLix.Utilities.Enums;

    public class EmailNotificationManager : BaseManager
    {
        /// <summary>
        /// Logger writing to the "general_log" target; the update and id lookup paths use it to
        /// record failures.
        /// </summary>
        private NLogLogger logger;

        public EmailNotificationManager()
        {
            this.logger = new NLogLogger("general_log");
        }

        public IEnumerable<EmailNotificationModel> GetAllNotifications()
        {
            var result = new List<EmailNotificationModel>();

            // ToList loads every row before mapping, so mapping runs in memory and not inside the
            // query; an empty table gives an empty list.
            var notifications = this.DbContext.EmailNotifications.ToList();

            foreach (var notification in notifications)
            {
                result.Add(this.Mapper.GetMappedObject<EmailNotification, EmailNotificationModel>(notification));
            }

            return result;
        }

        public bool UpdateNotification(EmailNotificationModel notificationModel)
        {
            try
            {
                // If no row has this Id, FirstOrDefault gives null and the next line throws; the
                // catch below turns that into a logged false.
                var notificationToUpdate = this.DbContext.EmailNotifications.FirstOrDefault(e => e.Id == notificationModel.Id);
                notificationToUpdate.Content = notificationModel.Content;
                notificationToUpdate.SysAdminContent = notificationModel.SysAdminContent;
                notificationToUpdate.SendToPW = notificationModel.SendToPW;
                notificationToUpdate.HUBContent = notificationModel.HUBContent;
                notificationToUpdate.DisplayOnHUB = notificationModel.DisplayOnHUB;
                // Only these five fields and the timestamp are copied; other columns keep their
                // stored values.
                notificationToUpdate.UpdatedDate = DateTime.UtcNow;

                // Marking the whole entry Modified makes SaveChanges write every column of the
                // row, not just the changed ones.
                this.DbContext.Entry(notificationToUpdate).State = System.Data.Entity.EntityState.Modified;
                this.DbContext.SaveChanges();

                return true;
            }
            catch (Exception ex)
            {
                logger.LogError(string.Format("Error updating notification {0} : {1}", notificationModel.Id, ex.ToString()));
                return false;
            }
        }

        public EmailNotificationModel GetNotificationById(int id)
        {
            var notification = this.DbContext.EmailNotifications.FirstOrDefault(n => n.Id == id);

            // Id 0 is treated the same as no match; this path logs the miss, while the type lookup
            // below does not.
            if (notification == null || notification.Id == 0)
            {
                logger.LogError(string.Format("Edit notification failed - notification with ID {0} does not exist.", id));
                return null;
            }

            return this.Mapper.GetMappedObject<EmailNotification, EmailNotificationModel>(notification);
        }

        public EmailNotificationModel GetNotificationByType(CustomNotificationEmailType type)
        {
            var notification = this.DbContext.EmailNotifications.FirstOrDefault(n => n.NotificationType == type);

            if (notification == null || notification.Id == 0)
            {
                return null;
            }

            return this.Mapper.GetMappedObject<EmailNotification, EmailNotificationModel>(notification);
        }

        public List<EmailNotificationFieldModel> GetEmailnotificationFields(CustomNotificationEmailType type)
        {
            var notificationType = this.DbContext.EmailNotificationTypes.FirstOrDefault(e => e.Type == type);

            // Null means the type itself is unknown; a known type with no fields yields an empty
            // list instead.
            if(notificationType == null)
            {
                return null;
            }

            var emailFields = new List<EmailNotificationFieldModel>();

            foreach(var field in notificationType.EmailNotificationFields)
            {
                emailFields.Add(this.Mapper.GetMappedObject<EmailNotificationField, EmailNotificationFieldModel>(field));
            }

            return emailFields;
        }
    }
}
