/*
 * Declares listing an organization's notifications for a user as a query, and closing one for that
 * user.
 */
using ElnoLix.BL.Model;
using System;
using System.Linq;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface INotificationManager
    {
        IQueryable<NotificationModel> GetAllNotifications(int organizationId, Guid userProfileId);
        void CloseNotification(int notificationId, Guid userProfileId);
    }
}
