/*
 * Updates the delivery, production, batch and hand-over state of post items in the database, and
 * queues webhook notification requests when delivery status changes. A single-item update uses a
 * supplied or inherited context and stores a request built by the webhooks manager. List updates
 * stamp one shared time and bulk-update the items. They then insert pending requests for the
 * organization's active production-status subscription on a background task. Production status
 * changes also write one history row per item. Several methods log failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.DL;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Managers
{
    public class PostItemStatusManager : BaseManager, IPostItemStatusManager
    {
        private readonly NLogLogger _logger;
        private readonly WebhooksManager _webhooksManager;

        public PostItemStatusManager()
        {
            _logger = new NLogLogger("post-item-status-manager");
            _webhooksManager = new WebhooksManager();
        }

        /// <summary>
        /// SaveChanges runs only when a webhook request is built, so if there is none the new
        /// status and drop-off time are left for the caller to save.
        /// </summary>
        public PostItemBase SetPostItemStatus(ElnoLixContext db, PostItemBase item,
            PostStatusTypes type, int organizationId)
        {
            try
            {
                item.StatusId = (int)type;
                if (type == PostStatusTypes.PostRoom)
                {
                    item.PostRoomDropOff = DateTime.UtcNow;
                }

                var request = _webhooksManager.CreateWebhookRequest(db, item, type, organizationId);
                if (request != null)
                {
                    db.WebhookPostItemRequests.Add(request);
                    db.SaveChanges();
                }

                return item;
            }
            catch (Exception e)
            {
                // The item is still returned, with any fields already set, so the caller cannot
                // tell a failed update from a successful one.
                _logger.LogError("Update status failed", e);
                return item;
            }
        }

        public PostItemBase SetPostItemStatus(PostItemBase item, PostStatusTypes type, int organizationId)
            => SetPostItemStatus(DbContext,item, type, organizationId);

        public void SetPostItemsStatuses(IEnumerable<PostItem> items, PostStatusTypes status, int? organizationId)
        {
            // The timestamp is taken once so every item in the batch gets the same UpdatedDate.
            var modificationDate = DateTime.UtcNow;

            foreach (var item in items)
            {
                item.StatusId = (int)status;
                item.UpdatedDate = modificationDate;
            }

            // Items are persisted in one bulk call before any webhook request is queued for them.
            DbContext.BulkUpdate(items);

            // The task is discarded, so the method returns before requests are inserted and an
            // exception there does not reach the caller.
            _ = Task.Run(() => CreatePostItemsRequestsFromList(items, organizationId));
        }

        public void SetPostRoomStatus(IEnumerable<PostItem> items, int? organizationId)
        {
            var modificationDate = DateTime.UtcNow;

            foreach (var item in items)
            {
                item.StatusId = (int)PostStatusTypes.PostRoom;
                item.PostRoomDropOff = modificationDate;
                item.UpdatedDate = modificationDate;
            }

            DbContext.BulkUpdate(items);

            _ = Task.Run(() =>
                CreatePostItemsRequestsFromList(items, organizationId));
        }

        private void CreatePostItemsRequestsFromList(IEnumerable<PostItem> items, int? organizationId)
        {
            // Only the first active subscription of the production-status webhook type is used; if
            // the organization has none, no requests are created.
            var webhookSubscription = DbContext.WebhookSubscriptions
                .FirstOrDefault(x => x.OrganizationId == (int) organizationId &&
                                     x.StatusId == (int) WebhookSubscriptionStatusTypes.OK &&
                                     x.WebhookTypeId == (int) WebhookTypes.PostItemProductionStatus);
            
            if (webhookSubscription != null)
            {
                var requests = new List<WebhookPostItemRequest>();
                foreach (var item in items)
                {
                    // Each item gets one pending request with zero retries, all tied to the same
                    // subscription.
                    requests.Add(new WebhookPostItemRequest
                    {
                        WebhookSubscriptionId = webhookSubscription.Id,
                        StatusId = (int) WebhookRequestTypes.Pending,
                        Retries = 0,
                        PostItemId = item.Id
                    });
                }

                DbContext.BulkInsert(requests);
            }
        }

        public void SetPostItemProductionStatus(IEnumerable<PostItem> items, ProductionStatusTypes status, Guid? userProfileId = null)
        {
            try
            {
                // The first item's status becomes FromStatusId for every history row; an empty
                // list makes First throw, which is caught and logged below.
                var previousStatus = items.First().ProductionStatusId;
                
                foreach (var item in items)
                {
                    item.ProductionStatusId = (int) status;
                }

                DbContext.BulkUpdate(items);

                var statuses = new List<PostItemProductionStatusHistory>();
                var newStatus = (int)status;
                var now = DateTime.UtcNow;

                foreach (PostItem item in items)
                {
                    statuses.Add(new PostItemProductionStatusHistory
                    {
                        PostItemId = item.Id,
                        FromStatusId = previousStatus,
                        ToStatusId = newStatus,
                        UpdatedByUserProfileId = userProfileId,
                        CreatedDate = now,
                    });
                }

                // History rows are inserted in a second bulk call, after the items themselves are
                // updated.
                DbContext.BulkInsert(statuses);
            }
            catch (Exception e)
            {
                _logger.LogError("Update production status failed", e);
            }
        }

        public IEnumerable<PostItem> GetPostItemsByStatus(PostStatusTypes status) =>
            DbContext.PostItems
                .Where(x => x.StatusId == (int) status);

        public void SetHandedOverDate(IEnumerable<PostItem> items)
        {
            // Only the date part is kept, so items handed over on the same UTC day share one
            // value.
            var date = DateTime.UtcNow.Date;
            foreach (var item in items)
            {
                item.RoyalMailHandoverDate = date;
            }

            DbContext.BulkUpdate(items);
        }

        internal void UpdateBatchStatus(IEnumerable<PostItem> items, PostItemBatchStatusTypes status)
        {
            try
            {
                List<int> itemIds = items.Select(x => x.Id).ToList();
                // The command is skipped for an empty list because "in ()" would not be valid SQL.
                if (itemIds.Any())
                {
                    string postItemIdsList = string.Join(", ", itemIds);

                    // IDs are placed in the SQL text, so IDs 4 and 7 give "WHERE Id in (4, 7)".
                    // The doubled braces leave a literal {0}, which is filled with the status
                    // argument.
                    var e = DbContext.Database.ExecuteSqlCommand(
                        $@"UPDATE PostItems
                           SET BatchStatusId = {{0}}
                           WHERE Id in ({postItemIdsList})", (int)status);
                }
            }
            catch (Exception e)
            {
                _logger.LogError("Update batch status status failed", e);
            }
        }
    }
}
