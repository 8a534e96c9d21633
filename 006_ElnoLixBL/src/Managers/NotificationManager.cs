/*
 * Stores and queries notifications. A notification with no NotificationMapping row targets every
 * organisation, one with a mapping row targets that organisation, and either can also be limited
 * to one user profile. Editing and adding keep at most one mapping per notification, and an
 * OrganizationId of 0 stands for no mapping; the organisation list offers 0 as "All" for the same
 * reason. GetAllNotifications builds the set a user sees from the dates, this targeting and the
 * dismiss history that CloseNotification writes. Tracked changes reach the database only through
 * the SaveChanges calls inside the changing methods.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using System.Data.Entity;

namespace ElnoLix.BL.Managers
{
    public class NotificationManager : BaseManager, INotificationManager
    {
        /// <summary>
        /// Finds the row by key and takes the organisation from the first mapping found. With no
        /// mapping, Organization is null and OrganizationId becomes 0, the same value the editor
        /// uses for every organisation.
        /// </summary>
        public NotificationModel GetNotificationById(int id)
        {
            var result = DbContext.Notifications.Find(id);
            var org = DbContext.NotificationMappings.Where(x => x.NotificationId == result.Id).FirstOrDefault()?.Organization;
            return new NotificationModel()
            {
                Id = result.Id,
                Title = result.Title,
                Description = result.Description,
                Dismissable = result.Dismissable,
                NotificationTypeId = result.NotificationTypeId,
                StartDate = result.StartDate,
                ExpiryDate = result.ExpiryDate,
                Organization = org,
                CreatedDate = result.CreatedDate,
                OrganizationId = org != null ? org.Id : 0,
                UserProfileId = result.UserProfileId
            };
        }

        /// <summary>
        /// Replaces the notification row and its organisation targeting in one SaveChanges, so the
        /// row update, the removed mappings and any new mapping are saved together.
        /// </summary>
        public void EditNotification(NotificationModel notification)
        {
            var notificationentity = Mapper.GetMappedObject<Model.NotificationModel, DL.Entities.Notification>(notification);
            // Marking the detached mapped entity Modified makes the save write every mapped column
            // of the row with this Id, so values missing from the model overwrite stored ones.
            DbContext.Entry(notificationentity).State = EntityState.Modified;

            // All existing mappings are removed before any new one is added, which keeps a
            // notification at one mapping at most; an OrganizationId of 0 leaves none.
            var oldOrgMapping = DbContext.NotificationMappings.Where(x => x.NotificationId == notification.Id);
            foreach (var map in oldOrgMapping)
            {
                DbContext.NotificationMappings.Remove(map);
            }
            if (notification.OrganizationId != 0)
            {
                DbContext.NotificationMappings.Add(new NotificationMapping
                {
                    OrganizationId = notification.OrganizationId,
                    NotificationId = notification.Id
                });
            }

            DbContext.SaveChanges();
        }

        /// <summary>
        /// Saves in two steps because the mapping row needs the Id the database generated for the
        /// new notification.
        /// </summary>
        public void Addnotification(NotificationModel notification)
        {
            var notificatoinentity = Mapper.GetMappedObject<Model.NotificationModel, DL.Entities.Notification>(notification);
            DbContext.Notifications.Add(notificatoinentity);
            DbContext.SaveChanges();
            // Reload reads the stored row back so the Id used for the mapping below is the
            // inserted one.
            DbContext.Entry(notificatoinentity).Reload();
            if (notification.OrganizationId != 0)
            {
                DbContext.NotificationMappings.Add(new NotificationMapping
                {
                    OrganizationId = notification.OrganizationId,
                    NotificationId = notificatoinentity.Id
                });
                DbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Takes ids as strings. int.Parse throws on a non-numeric item before the final
        /// SaveChanges, so nothing from the batch is deleted; ids with no row are skipped.
        /// </summary>
        public void RemoveNotifications(string[] selecteditems)
        {
            foreach (var item in selecteditems)
            {
                var notification = DbContext.Notifications.Find(int.Parse(item));

                if (notification != null)
                {
                    var oldOrgMapping = DbContext.NotificationMappings.Where(x => x.NotificationId == notification.Id);
                    foreach (var map in oldOrgMapping)
                    {
                        DbContext.NotificationMappings.Remove(map);
                    }

                    DbContext.Notifications.Remove(notification);
                }
            }
            DbContext.SaveChanges();
        }

        /// <summary>
        /// The -1 "Please Select" entry is a placeholder and 0 "All" is the no-mapping value. Each
        /// organisation shows as its name and account number, and a blank name with account A1
        /// gives "Not named yet (A1)".
        /// </summary>
        public IEnumerable<SelectListItem> GetAllOrganizationList()
        {
            var list = new List<SelectListItem>();
            list.Add(new SelectListItem { Text = "Please Select", Value = (-1).ToString() });
            list.Add(new SelectListItem { Text = "All", Value = 0.ToString() });
            list.AddRange(DbContext.Organizations.Select(x => new SelectListItem { Text = (!string.IsNullOrEmpty(x.Name) ? x.Name : "Not named yet") + " " + "(" + x.AccountNumber + ")", Value = x.Id.ToString() }));
            return list.AsEnumerable();
        }

        /// <summary>
        /// Users follow an "All" entry with an empty value, ordered by first then last name. "Not
        /// named yet" is used only when both names are null or empty, and the email always follows
        /// in brackets.
        /// </summary>
        public IEnumerable<SelectListItem> GetAllUserList()
        {
            var list = new List<SelectListItem>();
            list.Add(new SelectListItem { Text ="All", Value = string.Empty });
            list.AddRange(DbContext.UserProfiles.OrderBy(u => u.FirstName).ThenBy(u => u.LastName).Select(x => new SelectListItem { Text = ((!string.IsNullOrEmpty(x.FirstName) || !string.IsNullOrEmpty(x.LastName)) ? x.FirstName + " " + x.LastName : "Not named yet") + " (" + x.Email + ")"  , Value = x.Id.ToString()}));
            return list.AsEnumerable();
        }

        /// <summary>
        /// The notifications the user sees now: started and not expired, for every organisation
        /// (no mapping) or for his, for everyone or for him alone, and not dismissed by him.
        /// </summary>
        public IQueryable<NotificationModel> GetAllNotifications(int organizationId, System.Guid userProfileId)
        {
            // The time is read once and the query is returned unexecuted, so it runs in the
            // database when enumerated, against this moment. StartDate is inclusive and ExpiryDate
            // exclusive, and OrganizationId in each result is the caller's argument rather than a
            // value read from the mapping.
            var now = System.DateTime.UtcNow;
            return DbContext.Notifications
                .Where(n => n.StartDate <= now && n.ExpiryDate > now
                            && (n.UserProfileId == null || n.UserProfileId == userProfileId)
                            && (!DbContext.NotificationMappings.Any(m => m.NotificationId == n.Id)
                                || DbContext.NotificationMappings.Any(m => m.NotificationId == n.Id && m.OrganizationId == organizationId))
                            && !DbContext.NotificationDissmissHistories.Any(d => d.NotificationId == n.Id && d.UserProfileId == userProfileId))
                .Select(n => new NotificationModel
                {
                    Id = n.Id,
                    Title = n.Title,
                    Description = n.Description,
                    Dismissable = n.Dismissable,
                    NotificationTypeId = n.NotificationTypeId,
                    StartDate = n.StartDate,
                    ExpiryDate = n.ExpiryDate,
                    OrganizationId = organizationId,
                    CreatedDate = n.CreatedDate,
                    UserProfileId = n.UserProfileId
                });
        }

        /// <summary>
        /// Records a dismissal without checking Dismissable. A repeat call adds another row, and
        /// GetAllNotifications hides the notification either way because it tests for any row.
        /// </summary>
        public void CloseNotification(int notificationId, System.Guid userProfileId)
        {
            DbContext.NotificationDissmissHistories.Add(new NotificationDissmissHistory
            {
                NotificationId = notificationId,
                UserProfileId = userProfileId,
                CreatedDate = System.DateTime.UtcNow
            });
            DbContext.SaveChanges();
        }
    }
}
