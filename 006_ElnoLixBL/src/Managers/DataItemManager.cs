/*
 * Reads and updates DataItem rows through the DbContext inherited from BaseManager, filtering by
 * type, id, URN, status or the caller's role. GetDataItemsPaginated picks a base query from the
 * user's role and the tempPermissions flag, eager-loads related entities and hands the query to
 * Paginator. The two recall methods call S3StorageManager.MoveFile for each item's PDFId with both
 * configured bucket names, mark each moved item Recall, then save. Most getters return deferred
 * queries, so they run only when enumerated, against the same context.
 */
using System.Configuration;
using System.Data.Entity;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.DL;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElnoLix.BL.Managers
{
    public partial class DataItemManager : BaseManager, IDataItemManager
    {
        /// <summary>
        /// Role ids are compared with UserProfile.AspRoleId. The two support roles
        /// (SystemAdministrator and SysAdminSupport) see items from every owner.
        /// </summary>
        private const int SuperUserRoleId = (int)UserRoles.SuperUser;
        private const int AdministratorRoleId = (int)UserRoles.Administrator;
        private const int SupportRoleId = (int)UserRoles.SystemAdministrator;
        private const int SuperSupportRoleId = (int)UserRoles.SysAdminSupport;

        /// <summary>
        /// Read from app settings per instance, while AmazonBucketName below is read once per type;
        /// a missing key yields null.
        /// </summary>
        private readonly string amazonBucketNameError = System.Configuration.ConfigurationManager.AppSettings["AmazonBucketNameError"];
        private readonly S3StorageManager s3StorageManager;
        private static readonly string AmazonBucketName = System.Configuration.ConfigurationManager.AppSettings["AmazonBucketName"];

        public DataItemManager()
        {
            s3StorageManager = new S3StorageManager();
        }

        public DataItem CreateDataItem(DataItem item)
        {
            // SaveChanges runs at once, so Entity Framework writes store-generated values such as
            // an identity key back into the returned item.
            DbContext.DataItems.Add(item);
            DbContext.SaveChanges();
            return item;
        }

        public IEnumerable<DataItem> GetPrimaryDataItemsByType(MatchAndMergeTypes type)
        {
            return DbContext.DataItems.Where(x => x.MatchAndMergeType == type && x.DataItemType== DataItemTypes.Primary);
        }

        public IEnumerable<DataItem> GetSecondaryDataItemsByType(MatchAndMergeTypes type)
        {
            return DbContext.DataItems.Where(x => x.MatchAndMergeType == type && x.DataItemType == DataItemTypes.Secondary);
        }
        /// <summary>
        /// The items must be tracked by this DbContext for the status change to be saved; with an
        /// empty list this only flushes pending changes.
        /// </summary>
        public void UpdateDataItemStatus(List<DataItem> items, MatchAndMergeStatuses status)
        {
            foreach (DataItem item in items)
            {
                item.MatchAndMergeStatus = status;
            }

            DbContext.SaveChanges();
        }

        public void RecallItems(string[] selectedDataItems)
        {
            // Decoding is lazy, so a value that int.Parse rejects throws only when the query below
            // is materialized.
            IEnumerable<int> decodedStr = selectedDataItems.Select(x => int.Parse(StringHelper.Base64Decode(x)));
            // ToList loads and tracks the items before the loop, so their status edits are saved
            // by SaveChanges.
            IEnumerable<DataItem> items = GetDataItemsByIds(decodedStr).ToList();
            string bucketName = AmazonBucketName;
            
            foreach (DataItem dataItem in items)
            {
                bool wasSuccessful = s3StorageManager.MoveFile(dataItem.PDFId, bucketName, amazonBucketNameError);
                // On a failed move, items already marked Recall earlier in the loop are saved
                // before throwing; the failed item and any later ones keep their status.
                if(!wasSuccessful)
                {
                    DbContext.SaveChanges();
                    throw new ArgumentException("Unable to find DataItem " + dataItem.PDFId);
                }

                dataItem.MatchAndMergeStatus = MatchAndMergeStatuses.Recall;
            }
            DbContext.SaveChanges();
        }

        public IEnumerable<DataItem> GetDataItemsByIds(IEnumerable<int> selecteditems)
        {
            // Entity Framework translates Contains on the id list into an SQL IN clause.
            return DbContext.DataItems.Where(x => selecteditems.Contains(x.Id));
        }

        public IQueryable<DataItem> GetDataItemsByStatus(MatchAndMergeStatuses statusType)
        {
            return DbContext.DataItems.Where(x => x.MatchAndMergeStatus == statusType);
        }

        public Paginator<DataItem> GetDataItemsPaginated(UserProfile userProfile, bool tempPermissions, int page, int numberOfItems,  string orderBy, 
            bool isAcsending, Dictionary<string, object> filters = null)
        {
            // Processed is the default. A filter such as {"MatchAndMergeStatus": 2} sets status to
            // (MatchAndMergeStatuses)2, and the key is removed from the caller's dictionary so it
            // does not reach Paginator.
            MatchAndMergeStatuses status = MatchAndMergeStatuses.Processed;
            if (filters != null && filters.ContainsKey("MatchAndMergeStatus"))
            {
                status = (MatchAndMergeStatuses)Convert.ToInt32(filters["MatchAndMergeStatus"]);
                filters.Remove("MatchAndMergeStatus");
            }

            IQueryable<DataItem> query;
            // Support roles ignore tempPermissions. For other roles, tempPermissions returns
            // unexpired shared items whatever their status or owner, so the status filter is not
            // applied.
            if (userProfile.AspRoleId == SupportRoleId || userProfile.AspRoleId == SuperSupportRoleId)
            {
                query = GetAllDataItemsByUser(userProfile, status).AsQueryable();
            }
            else
            {
                if(tempPermissions)
                {
                    query = GetSharedItems();
                }
                else
                { 
                    query = GetAllDataItemsByUser(userProfile, status).AsQueryable(); ;
                }
                
            }
            // The includes make the paginated items carry their submission, its attachments, the
            // poster's profile and share details.
            query = query.Include(x => x.DocumentSubmission).Include(x => x.DocumentSubmission.DocumentSubmissionAttachments).Include(x => x.PostedByUserProfile)
                .Include(x => x.ShateDetails);

            Paginator<DataItem> paginator = new Paginator<DataItem>(DbContext, page, numberOfItems, orderBy, isAcsending ? OrderDirection.Ascending : OrderDirection.Descending,
                filters, null, query);

            return paginator;
        }

        public IQueryable<DataItem> GetSharedItems()
        {
            // Keeps only items that have share details whose EndDate is later than the current UTC
            // time.
            return DbContext.DataItems.Where(p => p.ShateDetails != null && p.ShateDetails.EndDate > DateTime.UtcNow);
        }

        /// <summary>
        /// Get the collection of DataItems for the given User
        /// Permissions:
        ///     Support:                           All DataItems with the given status.
        ///     Super Support:                     All DataItems with the given status.
        ///     Organization Administrator:        DataItems for the user's organization.
        ///     Organization Super User:           DataItems for the super user.
        ///     Organization Regular User:         DataItems owned by the user and those of team PostBoxes he/she may view.
        /// </summary>
        /// <param name="user"></param>
        /// <returns>All DataItems by user and his/hers organization.</returns> 
        public IEnumerable<DataItem> GetAllDataItemsByUser(UserProfile user, MatchAndMergeStatuses status=MatchAndMergeStatuses.Processed)
        {
            // Roles are checked in this order; any role not matched, including an unknown id,
            // falls through to the regular-user query.
            if (user.AspRoleId == SupportRoleId || user.AspRoleId == SuperSupportRoleId)
            {
                return GetDataItemsByStatus(status);
            }
            if(user.AspRoleId == AdministratorRoleId)
            {
                return GetDataItemsForAdministrator(user.OrganizationId, status);
            }
            if(user.AspRoleId == SuperUserRoleId)
            {
                return GetDataItemsForSuperUser(user.Id, status);
            }
            return GetDataItemsForRegularUser(user.Id, status);
        }


        /// <summary>
        /// Get Secured Data Items By User
        /// Shared with members, owned by user
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        private IEnumerable<DataItem> GetDataItemsForRegularUser(Guid userId, MatchAndMergeStatuses status)
        {
            // Owned items are those whose PostBatch was posted by the user.
            IQueryable<DataItem> ownedItems = DbContext.DataItems.Where(pi => pi.PostBatch.PostedByUserProfileId == userId && pi.MatchAndMergeStatus == status);
            // Team items sit in a team PostBox where the user is a team member whose permission
            // allows ViewItems.
            IQueryable<DataItem> teamItems = DbContext.DataItems.Where(pi => pi.PostBatch.PostBox.IsTeamBox
                && pi.PostBatch.PostBox.Teams.Any(t => t.Team.TeamMembers.Any(m => m.UserProfileId == userId && m.Permission.ViewItems))
                && pi.MatchAndMergeStatus == status);
            // Union removes duplicates, so an item that is both owned and team-visible appears
            // once.
            return ownedItems.Union(teamItems);
        }

        public void RecallItemsByUrn(List<string> dataItemUrns)
        {
            // Same recall steps as RecallItems, but items are matched by URN; URNs with no
            // matching item are skipped silently.
            IEnumerable<DataItem> items = GetDataItemsByUrn(dataItemUrns).ToList();
            string bucketName = AmazonBucketName;

            foreach (DataItem dataItem in items)
            {
                bool wasSuccessful = s3StorageManager.MoveFile(dataItem.PDFId, bucketName, amazonBucketNameError);
                if (!wasSuccessful)
                {
                    DbContext.SaveChanges();
                    throw new ArgumentException("Unable to find DataItem " + dataItem.PDFId);
                }

                dataItem.MatchAndMergeStatus = MatchAndMergeStatuses.Recall;
            }
            DbContext.SaveChanges();
        }

        public IQueryable<DataItem> GetDataItemsByUrn(List<string> urns)
        {
            return DbContext.DataItems.Where(x => urns.Contains(x.URN));
        }

        public void SetPostItemId(int dataItemId, int postItemId)
        {
            // An unknown dataItemId leaves everything unchanged and saves nothing.
            DataItem item = DbContext.DataItems.FirstOrDefault(x => x.Id == dataItemId);
            if(item != null)
            {
                item.PostItemId = postItemId;
                DbContext.SaveChanges();
            }
        }

        

    }
}
