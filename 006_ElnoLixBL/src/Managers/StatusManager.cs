/*
 * Moves postal items through a chain of statuses (PostTray, PostRoom, PostVan, PostMan,
 * Delivered), recording a balance deduction when items leave the tray and a status-history row for
 * each move. The two public Update methods drive the batch passes. The first moves tray items and
 * then room items. The second moves van items and then postman items. Each pass is gated by local
 * clock time, working days and per-package cut-off times. Those passes fetch at most 100 items at
 * a time, each batch in its own ElnoLixContext, and repeat until a query comes back empty.
 * MoveToPostRoom, MoveItems and the public history helpers use the inherited DbContext instead,
 * and NotifyLowBalance, shared by both paths, warns an organisation at most once a day.
 */
using AutoMapper;
using Microsoft.AspNet.SignalR.Client;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Model;
using ElnoLix.DL;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;
using Stripe;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Linq;

namespace ElnoLix.BL.Managers
{
    /// <summary>
    /// Relies on the inherited DbContext, Holidays, IsWorkingDay and GetPrevWorkingDay used below.
    /// </summary>
    public class StatusManager : BaseManager
    {
        /// <summary>
        /// Collaborators are built in the constructor rather than passed in, so every StatusManager
        /// gets its own set.
        /// </summary>
        private CustomNotificationEmail customNotificationEmail;
        private NotificationManager notificationManager;
        private NLogLogger logger;
        private PaymentManager paymentManager;
        private PostItemStatusManager postItemStatusManager;
        private OrganisationManager organisationManager;
        private BalanceManager balanceManager;
        private WebhooksManager webhooksManager;

        /// <summary>
        /// Compared against DateTime.Now.Hour, so these are local server hours: Delivered moves
        /// start at 18:00 and PostVan moves at 09:00.
        /// </summary>
        private readonly int sixPm = 18;
        private readonly int nineAm = 9;
        /// <summary>
        /// Rows fetched per batch; the loops refetch until a query returns nothing, so this only
        /// bounds the size of one SaveChanges.
        /// </summary>
        private readonly int batchQuantity = 100;
        /// <summary>
        /// Read from appSettings when the instance is constructed; a missing or non-numeric value
        /// makes int.Parse throw and construction fail. An unfunded tray item must be older than
        /// this many hours before the insufficient-funds email goes out.
        /// </summary>
        private readonly int PostTrayNotifHours = int.Parse(System.Configuration.ConfigurationManager.AppSettings["PostTrayNotifHours"]);
        /// <summary>
        /// Lifetime in days of the in-app "Insufficient funds" notification added by
        /// MoveToPostRoom.
        /// </summary>
        private readonly int NotificationDays = int.Parse(System.Configuration.ConfigurationManager.AppSettings["NotificationDays"]);


        public StatusManager()
        {
            customNotificationEmail = new CustomNotificationEmail();
            notificationManager = new NotificationManager();
            paymentManager = new PaymentManager();
            logger = new NLogLogger("statuslog");
            postItemStatusManager = new PostItemStatusManager();
            organisationManager = new OrganisationManager();
            balanceManager = new BalanceManager();
            webhooksManager = new WebhooksManager();
        }

        public void UpdatePostTrayAndPostRoomStatus()
        {
            var nowUtcTime = DateTime.UtcNow;
            // Midnight of today's UTC date plus a configured time; that DateTime has Kind
            // Unspecified, so ToUniversalTime treats it as local time and converts it, making each
            // cut-off a local clock time expressed in UTC.
            var earlyCuteOffUtcTime = new DateTime(nowUtcTime.Year, nowUtcTime.Month, nowUtcTime.Day).Add(ConfigurationSetting.EarlyCutOffTime).ToUniversalTime();
            var middleCutOffUtcTime = new DateTime(nowUtcTime.Year, nowUtcTime.Month, nowUtcTime.Day).Add(ConfigurationSetting.MidCutOffTime).ToUniversalTime();
            var lateCutOffUtcTime = new DateTime(nowUtcTime.Year, nowUtcTime.Month, nowUtcTime.Day).Add(ConfigurationSetting.LateCutOffTime).ToUniversalTime();
            //move from posttray
            logger.LogInfo("Start PostTray");
            // Runs before the PostRoom passes, so the items it moves are already in PostRoom when
            // those passes query.
            UpdateStatusOfItemInPostTray();
            logger.LogInfo("End PostTray");

            //move to postroom
            logger.LogInfo("Start PostRoom");
            // One pass per package cut-off type; a pass only takes items whose package uses that
            // type, except fast-tracked items, which match any pass.
            UpdateStatusOfItemInPostRoom(earlyCuteOffUtcTime, CutOffTimeTypes.Early);
            UpdateStatusOfItemInPostRoom(middleCutOffUtcTime, CutOffTimeTypes.Mid);
            UpdateStatusOfItemInPostRoom(lateCutOffUtcTime, CutOffTimeTypes.Late);
            logger.LogInfo("End PostRoom");
        }

        public void UpdatePostVanAdnPostManStatus()
        {
            var nowDate = DateTime.UtcNow;
            var earlyCuteOffUtcTime = new DateTime(nowDate.Year, nowDate.Month, nowDate.Day).Add(ConfigurationSetting.EarlyCutOffTime).ToUniversalTime();
            var middleCutOffUtcTime = new DateTime(nowDate.Year, nowDate.Month, nowDate.Day).Add(ConfigurationSetting.MidCutOffTime).ToUniversalTime();
            var lateCutOffUtcTime = new DateTime(nowDate.Year, nowDate.Month, nowDate.Day).Add(ConfigurationSetting.LateCutOffTime).ToUniversalTime();

            //move ti postvan
            logger.LogInfo("Start PostVan");
            UpdateStatusOfItemInPostVan(earlyCuteOffUtcTime, CutOffTimeTypes.Early);
            UpdateStatusOfItemInPostVan(middleCutOffUtcTime, CutOffTimeTypes.Mid);
            UpdateStatusOfItemInPostVan(lateCutOffUtcTime, CutOffTimeTypes.Late);
            logger.LogInfo("End PostVan");

            //move to postman
            logger.LogInfo("Start PostMan");
            // Runs after the PostVan passes, so items just moved to PostMan can reach Delivered in
            // the same call when it is 18:00 or later on a working day.
            UpdateStatusOfItemInPostMan();
            logger.LogInfo("End PostMan");
        }

        /// <summary>
        /// Move list of items from posttray to postroom
        /// </summary>
        /// <param name="organizationId">organization which attach to items</param>
        /// <param name="itemsToMove">items which will be moved</param>
        /// <returns>return list of items which cannot be moved due to balance insufficient funds</returns>
        public IEnumerable<PostItem> MoveToPostRoom(int? organizationId, IEnumerable<PostItem> itemsToMove)
        {
            // Each round moves the affordable items, drops them from the list and retries the rest
            // against a fresh balance. It ends when nothing is left or nothing remaining is
            // affordable.
            while (itemsToMove.Any())
            {
                if (organizationId != null)
                {
                    // Tried every round before the balance is read, so a top-up can fund the items
                    // still waiting.
                    paymentManager.TryAutoTopUp(organizationId.Value);
                }

                var org = organisationManager.GetOrganisationById(organizationId);
                var balance = balanceManager.GetOrganisationBalance(organizationId.Value);
                decimal sum = 0;
                // Cheapest first, taking items while the running total stays strictly below the
                // balance. Example: balance 10 and amounts 3, 4, 5 give totals 3, 7, 12, so 3 and
                // 4 move and 5 waits for the next round. A balance of 5 with a single item of 5
                // moves nothing.
                var itemsToUpdate = itemsToMove.OrderBy(x => x.AmountWithVAT).TakeWhile(x => (sum += x.AmountWithVAT) < balance).ToList();

                if (itemsToUpdate.Any())
                {
                    postItemStatusManager.SetPostRoomStatus(itemsToUpdate, organizationId);

                    // Deduction rows are queued on DbContext and persisted by the SaveChanges
                    // below together with the status changes.
                    AddHistoryRecord(itemsToUpdate, TransactionTypes.Deduction);

                    // If NotifyLowBalance saves its stamp, that SaveChanges on the same context
                    // also persists the pending status and deduction changes.
                    NotifyLowBalance(org);

                    AddPostHistory(itemsToUpdate, PostStatusTypes.PostRoom);

                    foreach (var item in itemsToUpdate)
                    {
                        logger.LogInfo("item PostTray updated", logger.GetStatusLogProperties(item));
                    }

                    DbContext.SaveChanges();
                }
                else
                {
                    if (itemsToMove.Any())
                    {
                        var errorMessage = TypeHelper.ToDescription(ReasonTypes.InsufficientFunds);
                        var dt = DateTime.UtcNow;

                        // No item is affordable: each remaining item gets the insufficient-funds
                        // message and one shared timestamp, then all are written with BulkUpdate.
                        foreach (var itemNoSufficientFunds in itemsToMove)
                        {
                            itemNoSufficientFunds.Error = errorMessage;
                            itemNoSufficientFunds.UpdatedDate = dt;
                        }
                        DbContext.BulkUpdate(itemsToMove);

                        // The lookup uses the first item's user profile. A new notification is
                        // added only if none with this title is returned, so repeated calls do not
                        // stack duplicates.
                        var userProfileId = itemsToMove.First().PostBatch.UserProfile.Id;
                        var notifications = notificationManager.GetAllNotifications(org.Id, userProfileId).Where(n => n.Title == "Insufficient funds");
                        if (!notifications.Any())
                        {
                            notificationManager.Addnotification(new NotificationModel()
                            {
                                CreatedDate = DateTime.UtcNow,
                                Title = "Insufficient funds",
                                Description = "There are insufficient funds to process your order. Please top up",
                                Dismissable = true,
                                NotificationTypeId = (int)NotificationTypes.Information,
                                StartDate = DateTime.UtcNow,

                                ExpiryDate = DateTime.UtcNow.AddDays(NotificationDays),
                                OrganizationId = org.Id
                            });
                        }

                        DbContext.SaveChanges();

                        NotifyLowBalance(org);

                        // The unmoved items go back to the caller; the empty list at the end means
                        // every item was moved.
                        return itemsToMove;
                    }

                    break;
                }

                // Matching on ids drops exactly the items moved this round; ToList fixes the
                // remainder before the next round.
                var movedItemIds = itemsToUpdate.Select(x => x.Id).ToList();
                itemsToMove = itemsToMove.Where(x => !movedItemIds.Contains(x.Id)).ToList();
            }

            return new List<PostItem>();
        }

        internal void MoveItems(IEnumerable<PostItem> items, PostStatusTypes status, int? organizationId)
        {
            // Logs before the empty check, so an empty call still writes a line with empty
            // parentheses.
            var itemIds = string.Join(", ", items.Select(x => x.Id));
            logger.LogInfo($"Move items invoked. Ids: ({itemIds}). StatusId: {(int)status}");

            if (!items.Any())
                return;

            postItemStatusManager.SetPostItemsStatuses(items, status, organizationId);

            // Status changes are saved before the history rows are bulk inserted.
            DbContext.SaveChanges();

            AddPostHistory(items, status);
        }

        public void NotifyLowBalance(Organization org)
        {
            try
            {
                // Reloads the organisation from this context rather than using the passed object,
                // which may come from another context, as it does in the PostTray pass.
                var organization = DbContext.Organizations.Find(org.Id);
                // Returns if a warning was stamped within the last 24 hours.
                if (organization.LastNotification != null && organization.LastNotification > DateTime.UtcNow.AddDays(-1))
                {
                    return;
                }

                var lastTopUpAmount = organization.LastTopUpAmount;
                // The threshold is a percentage of the last top-up, cast to decimal first so 20 /
                // 100 is not integer zero. Example: last top-up 200 at 20% gives 40, so a balance
                // of 35 triggers the warning and 40 does not.
                var lowLimitAmount = lastTopUpAmount * ((decimal)ConfigurationSetting.BalanceWarningPercentage / 100);

                var balance = balanceManager.GetOrganisationBalance(organization.Id);
                if (balance < lowLimitAmount)
                {
                    var now = DateTime.UtcNow;
                    // The stamp is saved before the email is sent, so a failed send still counts
                    // as the day's warning. The caller's object gets the same stamp so it matches
                    // the reloaded entity.
                    organization.LastNotification = now;
                    org.LastNotification = now;
                    DbContext.Entry(organization).State = EntityState.Modified;
                    DbContext.SaveChanges();

                    //send notification email
                    try
                    {
                        logger.LogInfo($"Low balance email notification sending.... {organization.Id}, {organization.Name} ({organization.AccountNumber})");
                        customNotificationEmail.SendNotification(organization, CustomNotificationEmailType.BalanceWarning);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError("Low balance email notification sending error.", ex);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed, so a notification problem does not stop the
                // status move that called this.
                var error = $"{GetType().Name} end with error - Cannot send low balance message to {org.Id}";
                logger.LogError(error);
                var message = GetType().Name + " end with error - " + e.Message;
                logger.LogError(message);
            }
        }

        /// <summary>
        /// Queues a balance-history row on DbContext without saving, so the caller must call
        /// SaveChanges. item.PostBatch.UserProfile must be reachable.
        /// </summary>
        public void AddHistoryRecord(PostItem item, TransactionTypes transactionType)
        {
            var balanceHistory = new BalanceHistory
            {
                TransactionAmount = item.AmountWithVAT,
                UserProfileId = item.PostBatch.UserProfile.Id,
                TransactionDate = DateTime.UtcNow,
                TransactionTypeId = (int)transactionType,
                PostItemId = item.Id,
                OrganizationId = item.PostBatch.UserProfile.OrganizationId
            };

            DbContext.BalanceHistories.Add(balanceHistory);
        }

        public void AddHistoryRecord(IEnumerable<PostItem> items, TransactionTypes transactionType)
        {
            // Select is lazy and AddRange enumerates it once; TransactionDate is read per item, so
            // rows from one call may differ slightly in time.
            var balanceHistories = items.Select(item => new BalanceHistory
            {
                TransactionAmount = item.AmountWithVAT,
                UserProfileId = item.PostBatch.UserProfile.Id,
                TransactionDate = DateTime.UtcNow,
                TransactionTypeId = (int)transactionType,
                PostItemId = item.Id,
                OrganizationId = item.PostBatch.UserProfile.OrganizationId
            });

            DbContext.BalanceHistories.AddRange(balanceHistories);
        }

        /// <summary>
        /// Move items from PostMan to Delivered
        /// </summary>
        private void UpdateStatusOfItemInPostMan()
        {
            var holidays = Holidays;
            // Local time, not UTC: the working-day check and the 18:00 check use the server clock.
            var nowTime = DateTime.Now;

            if (!IsWorkingDay(holidays, nowTime))
            {
                return;
            }

            if (nowTime.Hour < sixPm)
            {
                return;
            }

            var hasItemsToProcess = true;

            // Each batch must leave PostMan status once saved, or the same items would be fetched
            // again and the loop would not end. A fresh context per batch keeps tracked entities
            // from piling up.
            while (hasItemsToProcess)
            {
                using (var db = new ElnoLixContext())
                {
                    var items = db.PostItems.Where(pi => pi.StatusId == (int)PostStatusTypes.PostMan)
                              .Take(batchQuantity).ToList();

                    // An empty batch clears the flag; the foreach and SaveChanges below then run
                    // once on nothing.
                    if (!items.Any())
                    {
                        hasItemsToProcess = false;
                    }

                    foreach (var item in items)
                    {
                        var mappedItem = item;
                        // The status change and its history row share the batch context and are
                        // saved together below.
                        mappedItem = (PostItem)postItemStatusManager.SetPostItemStatus(db, item, PostStatusTypes.Delivered, mappedItem.PostBatch.UserProfile.OrganizationId);
                        AddPostHistory(db, mappedItem.Id, PostStatusTypes.Delivered);
                        logger.LogInfo("item PostMan updated", logger.GetStatusLogProperties(mappedItem));
                    }

                    db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Move items from PostTray to PostRoom
        /// </summary>        
        private void UpdateStatusOfItemInPostTray()
        {
            var postTrayMaxDaysHeld = ConfigurationSetting.PostTrayMaxDaysHeld;
            // Unfunded items created before this date are rejected instead of left waiting.
            var fromDate = DateTime.UtcNow.AddDays(-postTrayMaxDaysHeld);
            var utc = DateTime.UtcNow;

            var postTrayDefaultTimeInMinutes = ConfigurationSetting.DefaultPostTrayWaitingMin;
            // Default waiting window for items without their own PostTrayWaitingTimeMin.
            var postTrayEndTime = utc.AddMinutes(-postTrayDefaultTimeInMinutes);

            var hasItemsToProcess = true;

            while (hasItemsToProcess)
            {
                using (var db = new ElnoLixContext())
                {
                    // Eligible once the item's own waiting time, or the default, has passed.
                    // Example at 10:45 with a default of 60: an item created at 10:00 with its own
                    // 30 minutes qualifies (10:00 < 10:15), but with no value of its own it does
                    // not (10:00 is not before 09:45). EntityFunctions.AddMinutes lets the per-row
                    // arithmetic run in SQL.
                    var postTrayItemsDs = db.PostItems.Where(pi => pi.StatusId == (int)PostStatusTypes.PostTray)
                        .Where(i => i.PostTrayWaitingTimeMin != null && i.CreatedDate < EntityFunctions.AddMinutes(utc, -i.PostTrayWaitingTimeMin.Value)
                                    || i.PostTrayWaitingTimeMin == null && i.CreatedDate < postTrayEndTime);

                    // Items handled in this run get an UpdatedDate later than utc, so unfunded
                    // items left in PostTray are not fetched again; without this filter the loop
                    // would keep returning them and never end.
                    var postTrayItems = postTrayItemsDs
                        .Where(i => i.UpdatedDate == null || i.UpdatedDate < (DateTime?)utc)
                        .Take(batchQuantity).ToList();

                    if (!postTrayItems.Any())
                    {
                        hasItemsToProcess = false;
                    }

                    var items = new List<PostItemBase>();
                    var webhooksRequest = new List<WebhookPostItemRequest>();

                    foreach (var item in postTrayItems)
                    {
                        var mappedItem = item;

                        var organizationId = mappedItem.PostBatch.UserProfile.OrganizationId;
                        // Top-up and balance are checked per item, so one batch can span several
                        // organisations.
                        paymentManager.TryAutoTopUp(organizationId);
                        var balance = balanceManager.GetOrganisationBalance(organizationId);

                        var organization = db.Organizations.Find(organizationId);

                        // Strict: the balance must stay above zero after the charge. Balance 10
                        // and amount 10 leave 0, so that item is not moved.
                        if (balance - mappedItem.AmountWithVAT > 0)
                        {
                            // The status is set directly here, while the rejection branch and the
                            // other passes go through SetPostItemStatus.
                            mappedItem.StatusId = (int)PostStatusTypes.PostRoom;
                            mappedItem.PostRoomDropOff = DateTime.UtcNow;
                            mappedItem.UpdatedDate = DateTime.UtcNow;

                            // Webhook requests are gathered and bulk inserted after the batch; a
                            // null result adds nothing.
                            var webhookRequestItem = webhooksManager.CreateWebhookRequest(db, item, PostStatusTypes.PostRoom, organizationId);
                            if (webhookRequestItem != null)
                            {
                                webhooksRequest.Add(webhookRequestItem);
                            }

                            AddHistoryRecord(db, mappedItem, TransactionTypes.Deduction);

                            NotifyLowBalance(organization);

                            AddPostHistory(db, mappedItem.Id, PostStatusTypes.PostRoom);

                            logger.LogInfo("item PostTray updated", logger.GetStatusLogProperties(mappedItem));
                        }
                        else
                        {
                            //reject item
                            if (mappedItem.CreatedDate < fromDate)
                            {
                                // Held longer than PostTrayMaxDaysHeld: rejected with its own
                                // history row and no deduction.
                                mappedItem = (PostItem)postItemStatusManager.SetPostItemStatus(db, item, PostStatusTypes.RejectedInsufficientFunds, organizationId);
                                mappedItem.Error = TypeHelper.ToDescription(ReasonTypes.InsufficientBalance);

                                AddPostHistory(db, mappedItem.Id, PostStatusTypes.RejectedInsufficientFunds);

                                logger.LogError("item PostTray rejected", logger.GetStatusLogProperties(mappedItem));
                            }
                            else
                            {
                                // Still within the holding period: the item stays in PostTray with
                                // an error, and its new UpdatedDate keeps it out of later batches
                                // in this run.
                                mappedItem.Error = TypeHelper.ToDescription(ReasonTypes.InsufficientFunds);
                                mappedItem.UpdatedDate = DateTime.UtcNow;

                                NotifyLowBalance(organization);

                                // At most one email a day per organisation, and only for items
                                // older than PostTrayNotifHours. Example with 4 hours at 12:00: an
                                // item created at 07:00 qualifies if the last item email was at or
                                // before 12:00 the previous day.
                                if (item.CreatedDate < utc.AddHours(-PostTrayNotifHours)
                                    && (organization.LastItemNotification == null || organization.LastItemNotification <= utc.AddDays(-1)))
                                {
                                    customNotificationEmail.SendNotification(organization, CustomNotificationEmailType.PostTrayInsufficientFunds);

                                    organization.LastItemNotification = utc;
                                    db.Entry(organization).State = EntityState.Modified;
                                }
                            }
                        }

                        // Saved per item, so this item's deduction is stored before the next
                        // item's balance is read.
                        db.SaveChanges();
                        items.Add(mappedItem);
                    }

                    // After the loop, every collected item is written again with BulkUpdate, and
                    // the webhook requests are inserted in one call.
                    db.BulkUpdate(items);
                    db.BulkInsert(webhooksRequest);
                }
            }
        }

        /// <summary>
        /// Methods moves items statuses from PostVan to Post Man checking company's cut off time type
        /// </summary>
        /// <param name="cutOffTime">time from cut off time configuration</param>
        /// <param name="cutOffTimeType">enum for early, mid, late company's time options</param>
        private void UpdateStatusOfItemInPostVan(DateTime cutOffTime, CutOffTimeTypes cutOffTimeType)
        {
            var holidays = Holidays;
            var nowTime = DateTime.Now;
            // Fast-track cut-off: today's local date at midnight plus the configured time,
            // converted to UTC.
            var fastTraicCutOffTime = new DateTime(nowTime.Year, nowTime.Month, nowTime.Day).Add(
                ConfigurationSetting.FastTrackingCutOffTime).ToUniversalTime();

            // Nothing moves before 09:00 local time.
            if (nowTime.Hour < nineAm)
            {
                return;
            }

            // First-class items are checked against the count-2 bounds and second-class items
            // against the count-3 bounds. The fast-track bounds start from the fast-track cut-off
            // instead of the package cut-off.
            var prevWorkingDay = GetPrevWorkingDay(holidays, cutOffTime, 2);
            var prevFastTrackDay = GetPrevWorkingDay(holidays, fastTraicCutOffTime, 2);
            var prevTwoWorkingDays = GetPrevWorkingDay(holidays, cutOffTime, 3);
            var prevTwoFastTrackDays = GetPrevWorkingDay(holidays, fastTraicCutOffTime, 3);

            var hasItemsToProcess = true;

            while (hasItemsToProcess)
            {
                using (var db = new ElnoLixContext())
                {
                    // Only batched PostVan items: items past their class's bound whose package
                    // uses this cut-off type, or fast-tracked items past the fast-track bound
                    // whatever their package. The first of the three calls therefore takes the
                    // fast-tracked items.
                    var items = db.PostItems
                              .Where(pi => pi.StatusId == (int)PostStatusTypes.PostVan && pi.BatchStatusId == (int)PostItemBatchStatusTypes.Batched)
                              .Where(i => i.PostBatch.IsFirstClass && ((i.CreatedDate < prevWorkingDay && i.PostBatch.UserProfile.Organization.Package.PackageSpec.CutOffTimeType == (int)cutOffTimeType)
                                                                        || (i.IsFastTracked && i.CreatedDate < prevFastTrackDay))
                                      || i.PostBatch.IsSecondClass && ((i.CreatedDate < prevTwoWorkingDays && i.PostBatch.UserProfile.Organization.Package.PackageSpec.CutOffTimeType == (int)cutOffTimeType)
                                                                       || (i.IsFastTracked && i.CreatedDate < prevTwoFastTrackDays)))
                              .Take(batchQuantity).ToList();

                    if (!items.Any())
                    {
                        hasItemsToProcess = false;
                    }

                    foreach (var item in items)
                    {
                        var mappedItem = item;
                        mappedItem = (PostItem)postItemStatusManager.SetPostItemStatus(db, item, PostStatusTypes.PostMan, mappedItem.PostBatch.UserProfile.OrganizationId);
                        AddPostHistory(db, mappedItem.Id, PostStatusTypes.PostMan);
                        logger.LogInfo("item PostVan updated", logger.GetStatusLogProperties(mappedItem));
                    }

                    db.SaveChanges();
                }
            }
        }

        private void UpdateStatusOfItemInPostRoom(DateTime cutOffTime, CutOffTimeTypes cutOffTimeType)
        {
            var holidays = Holidays;
            var curUtc = DateTime.UtcNow;
            // Built from today's UTC date, whereas the PostVan pass uses the local date.
            var fastTrackCutOffTime = new DateTime(curUtc.Year, curUtc.Month, curUtc.Day).Add(
                ConfigurationSetting.FastTrackingCutOffTime).ToUniversalTime();

            // Nothing moves on non-working days or before the configured pickup time, both judged
            // on local time.
            if (!IsWorkingDay(holidays, DateTime.Now) || DateTime.Now.TimeOfDay < ConfigurationSetting.RoyalMailPickUpTime)
            {
                return;
            }

            var hasItemsToProcess = true;

            while (hasItemsToProcess)
            {
                using (var db = new ElnoLixContext())
                {
                    // Batched PostRoom items created before this type's cut-off, or fast-tracked
                    // items created before the fast-track cut-off whatever their package.
                    var items = db.PostItems
                              .Where(pi => pi.StatusId == (int)PostStatusTypes.PostRoom)
                              .Where(x => x.BatchStatusId == (int)PostItemBatchStatusTypes.Batched && (
                                x.PostBatch.UserProfile.Organization.Package.PackageSpec.CutOffTimeType == (int)cutOffTimeType && x.CreatedDate < cutOffTime
                                    || x.IsFastTracked && x.CreatedDate < fastTrackCutOffTime))
                              .Take(batchQuantity).ToList();

                    if (!items.Any())
                    {
                        hasItemsToProcess = false;
                    }

                    foreach (var item in items)
                    {
                        var mappedItem = item;
                        mappedItem = (PostItem)postItemStatusManager.SetPostItemStatus(db, item, PostStatusTypes.PostVan, mappedItem.PostBatch.UserProfile.OrganizationId);
                        AddPostHistory(db, mappedItem.Id, PostStatusTypes.PostVan);
                        logger.LogInfo("item PostRoom updated", logger.GetStatusLogProperties(mappedItem));
                    }

                    db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Same row as the public overload but queued on the batch context, so that batch's
        /// SaveChanges persists it.
        /// </summary>
        private void AddHistoryRecord(ElnoLixContext db, PostItem item, TransactionTypes transactionType)
        {
            var balanceHistory = new BalanceHistory
            {
                TransactionAmount = item.AmountWithVAT,
                UserProfileId = item.PostBatch.UserProfile.Id,
                TransactionDate = DateTime.UtcNow,
                TransactionTypeId = (int)transactionType,
                PostItemId = item.Id,
                OrganizationId = item.PostBatch.UserProfile.OrganizationId
            };

            db.BalanceHistories.Add(balanceHistory);
        }

        /// <summary>
        /// Queued on the given context only; the caller's SaveChanges persists it.
        /// </summary>
        private void AddPostHistory(ElnoLixContext db, int postItemId, PostStatusTypes newStatus)
        {
            var history = new PostStatusHistory
            {
                PostItemId = postItemId,
                StatusId = (int)newStatus,
                CreatedDate = DateTime.UtcNow
            };

            db.PostStatusHistory.Add(history);
        }

        /// <summary>
        /// Logs the ids, then builds one history row per item, all sharing one CreatedDate, and
        /// writes them with BulkInsert on the inherited DbContext.
        /// </summary>
        private void AddPostHistory(IEnumerable<PostItem> items, PostStatusTypes newStatus)
        {
            var itemsIds = string.Join(", ", items.Select(x => x.Id));
            logger.LogInfo($"AddPostHistory invoked. Ids: ({itemsIds}). StatusId: {(int)newStatus}");
            {
                var statusId = (int)newStatus;
                var createdDate = DateTime.UtcNow;
                var postHistory = items.Select(item => new PostStatusHistory
                {
                    PostItemId = item.Id,
                    StatusId = statusId,
                    CreatedDate = createdDate
                });

                DbContext.BulkInsert(postHistory);
            }
        }
    }
}
