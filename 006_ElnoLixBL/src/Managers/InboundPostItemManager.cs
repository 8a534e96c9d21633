/*
 * Takes scanned PDFs from a storage bucket, turns each into an inbound post item, and drives that
 * item through approval, charging, sharing, reading, original requests and splitting. An item's
 * organisation comes from the account prefix of its file name, or, for the A9999999 prefix, from
 * the sender of a sent item whose URN is read from a barcode. The PDF is timestamped, moved to a
 * second bucket and priced from its page count plus VAT before the row is inserted. Items the code
 * cannot tie to one organisation wait in AwaitingApproval until AssignInboundItem and Approve run.
 * Nearly every method saves through the shared DbContext as soon as it changes a row, so a failure
 * partway leaves the earlier steps saved. CheckForNewPost, CheckForSplits and
 * NotifyInboundCaseHandlers look for pending work on their own, and the remaining members answer
 * list, count and access queries.
 */
using ElnoLix.CommonModels.Models;
using ElnoLix.DL;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity.Migrations;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Mapper;
using ElnoLix.BL.Model;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.BL.Managers.API;
using ElnoLix.BL.Workflows.Domain;
using ElnoLix.DL.Entities;
using ElnoLix.PDF;
using ElnoLix.Utilities;
using ElnoLix.Utilities.Enums;
using System.Net.Mail;
using System.Data.Entity;
using System;
using ElnoLix.Utilities.Helper;

namespace ElnoLix.BL.Managers
{
    /// <summary>
    /// Most item-level actions take Base64-encoded item ids, which are decoded to ints before
    /// lookup. Status comparisons such as "StatusId &gt; AwaitingApproval" rely on the numeric
    /// order of the status enums.
    /// </summary>
    public class InboundPostItemManager : BaseManager, IInboundManager
    {
        /// <summary>
        /// Collaborating managers, each created once in the constructor and reused by every call on
        /// this instance.
        /// </summary>
        private S3StorageManager s3StorageManager;
        private AccountManager accountManager;
        private PackageManager packageManager;
        private PdfManipulator _pdfManipulator;
        private InboundPostItemShareManager inboundPostItemShareManager;
        private PaymentManager paymentManager;
        private NotificationManager notificationManager;
        private StatusManager statusManager;
        private InboundPostRulesManager inboundPostRulesManager;
        private EmailManager emailManager;
        private BalanceManager balanceManager;
        private OrganisationManager organisationManager;
        /// <summary>
        /// Creates the PdfManipulator on first use and returns the same instance after that, so
        /// instances that never touch a PDF never build one.
        /// </summary>
        private PdfManipulator pdfManipulator
        {
            get
            {
                if (this._pdfManipulator != null)
                    return this._pdfManipulator;

                this._pdfManipulator = new PdfManipulator();
                return this._pdfManipulator;
            }
        }

        /// <summary>
        /// Scratch folder for downloaded PDFs. AddTimestamp and GetPostItemUrn create it if needed.
        /// GetInboundDetails writes into it without checking, which works in ProcessNewInbound only
        /// because GetPostItemUrn and AddTimestamp run first.
        /// </summary>
        private readonly string TemporaryFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp");
        /// <summary>
        /// Settings are read when the object is built. The Int32.Parse and Double.Parse calls below
        /// throw if a key is missing or not numeric, so a bad config makes the constructor fail.
        /// </summary>
        private readonly string amazonBucketInboundScanned = System.Configuration.ConfigurationManager.AppSettings["AmazonBucketInboundScanned"];
        private readonly string amazonBucketInbound = System.Configuration.ConfigurationManager.AppSettings["AmazonBucketInbound"];
        private readonly int notificationDays = Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["NotificationDays"]);
        private readonly string smptEmail = System.Configuration.ConfigurationManager.AppSettings["smptEmail"];
        private readonly string sender = System.Configuration.ConfigurationManager.AppSettings["customNotificationsSender"];
        private readonly string environmentDomain = System.Configuration.ConfigurationManager.AppSettings["EnvironmentDomain"];
        /// <summary>
        /// CaseHandlerEmailNotificationPeriod is in hours and is the minimum gap between two
        /// reminder emails to the same case handler. The start and end hours are exclusive bounds
        /// on the local hour: with 8 and 18, mails go out only from 09:00 to 17:59.
        /// </summary>
        private readonly double CaseHandlerEmailNotificationPeriod = Double.Parse(System.Configuration.ConfigurationManager.AppSettings["CaseHandlerEmailNotificationPeriod"]);
        private readonly double CaseHandlerEmailNotificationStartHour = Double.Parse(System.Configuration.ConfigurationManager.AppSettings["CaseHandlerEmailNotificationStartHour"]);
        private readonly double CaseHandlerEmailNotificationEndHour = Double.Parse(System.Configuration.ConfigurationManager.AppSettings["CaseHandlerEmailNotificationEndHour"]);
        private NLogLogger logger;

        /// <summary>
        /// The constructor has no parameters and builds all of its dependencies itself, so each
        /// manager gets its own instances.
        /// </summary>
        public InboundPostItemManager()
        {
            this.s3StorageManager = new S3StorageManager(null, null, null);
            this.accountManager = new AccountManager();
            this.packageManager = new PackageManager();
            this.inboundPostItemShareManager = new InboundPostItemShareManager();
            this.paymentManager = new PaymentManager();
            this.notificationManager = new NotificationManager();
            this.statusManager = new StatusManager();
            this.inboundPostRulesManager = new InboundPostRulesManager();
            this.emailManager = new EmailManager();
            this.balanceManager = new BalanceManager();
            this.organisationManager = new OrganisationManager();
            this.logger = new NLogLogger("inbound-manager");
        }

        /// <summary>
        /// Get all Inbound Post Items.
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="maxItemsDisplayed"></param>
        /// <returns></returns>
        public IQueryable<InboundPostItemModel> GetAll(DateTime? startDate, DateTime? endDate, int maxItemsDisplayed)
        {

            // Hides items still being handled: split items until their split reaches
            // SplitCompleted or beyond, and anything in AwaitingApproval or below. startDate is
            // inclusive and endDate exclusive, and a null bound is ignored.
            var query =
            DbContext.InboundPostItems
            .Where(inboundPostItem => (!inboundPostItem.IsSplitItem || inboundPostItem.SplitStatusId >= (int)InboundSplitStatusTypes.SplitCompleted) && inboundPostItem.StatusId > (int)InboundPostStatusTypes.AwaitingApproval && (startDate == null || inboundPostItem.CreatedDate >= startDate) && (endDate == null || inboundPostItem.CreatedDate < endDate))
            .OrderByDescending(inboundPostItem => inboundPostItem.CreatedDate);

            // Take is applied to the ordered query before mapping, so at most maxItemsDisplayed of
            // the newest rows are returned.
            return ElnolixAutomapperWrapper.To<InboundPostItemModel>(query.Take(maxItemsDisplayed));
        }

        /// <summary>
        /// Get Inbound Post Items for organization.
        /// </summary>
        /// <returns></returns>
        public IQueryable<InboundPostItemModel> GetAllForOrganization(int organizationId)
        {
            // Uses the same visibility rule as GetAll, limited to one organisation, with no date
            // bounds and no row limit.
            var query =
            DbContext.InboundPostItems
            .Where(inboundPostItem => inboundPostItem.OrganizationId == organizationId && inboundPostItem.StatusId > (int)InboundPostStatusTypes.AwaitingApproval && (!inboundPostItem.IsSplitItem || inboundPostItem.SplitStatusId >= (int)InboundSplitStatusTypes.SplitCompleted))
            .OrderByDescending(inboundPostItem => inboundPostItem.CreatedDate);
            return ElnolixAutomapperWrapper.To<InboundPostItemModel>(query);
        }

        /// <summary>
        /// Get all Inbound Post Items that has shares.
        /// </summary>
        /// <returns></returns>
        public IQueryable<InboundPostItemModel> GetSharedItems()
        {
            // Lists items whose support share is still running, meaning its EndDate is in the
            // future. ShareItemsWithSupport sets that EndDate, and after it passes the item drops
            // out of this list.
            var query =
            DbContext.InboundPostItems
            .Where(p => p.ShareDetails != null && p.ShareDetails.EndDate > DateTime.UtcNow)
            .OrderByDescending(x => x.CreatedDate);

            return ElnolixAutomapperWrapper.To<InboundPostItemModel>(query);
        }

        /// <summary>
        /// Get Inbound Post Item by id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public InboundPostItemModel GetById(int id)
        {
            // FirstOrDefault yields null when no row has this id, and that null is passed straight
            // to the mapper.
            var inboundItem = DbContext.InboundPostItems.FirstOrDefault(ib => ib.Id == id);
            return GetMappedObject(inboundItem);
        }

        /// <summary>
        /// Get Inbound Post Item by unique number reference.
        /// </summary>
        /// <param name="referenceNumber">Inbound Post Item reference number</param>
        /// <returns></returns>
        public InboundPostItemModel GetByUniqueNumberReference(string referenceNumber)
        {
            var inboundItem = DbContext.InboundPostItems.FirstOrDefault(ib => ib.UniqueNumberReference == referenceNumber);
            return GetMappedObject(inboundItem);
        }

        /// <summary>
        /// Get Inbound Post Items unread count.
        /// </summary>
        /// <returns></returns>
        public int GetUnreadCountForOrganization(int organizationId)
        {
            // Counts as unread only the items still in status Received. MarkAsRead moves them to
            // Read, and MarkAsUnread moves them back. The visibility rule matches
            // GetAllForOrganization.
            var itemsCollections = DbContext.InboundPostItems.Where(inboundPostItem => inboundPostItem.OrganizationId == organizationId && inboundPostItem.StatusId == (int)InboundPostStatusTypes.Received && (!inboundPostItem.IsSplitItem || inboundPostItem.SplitStatusId >= (int)InboundSplitStatusTypes.SplitCompleted));
            return itemsCollections.ToList().Count();
        }

        /// <summary>
        /// Get the unread count of Inbound Post Items and Shared Inbound Post Items.
        /// </summary>
        /// <returns></returns>
        public int GetItemOrShareUnreadCountForOrganization(int organizationId, Guid userId, bool hasInboundAccess)
        {
            // A user with inbound permission sees the organisation-wide unread count. Any other
            // user sees only the unread items shared with them.
            if (hasInboundAccess)
            {
                return GetUnreadCountForOrganization(organizationId);
            }
            else {
                return inboundPostItemShareManager.GetUnreadCountForUser(userId);
            }
        }

        /// <summary>
        /// Mark Inbound Post Item as read.
        /// </summary>
        /// <param name="postId">Post Id</param>
        /// <param name="user">UserProfile</param>
        public void MarkAsRead(int postId, UserProfile user)
        {
            // Only Received becomes Read, so items already at a later status such as
            // OriginalRequested keep it. The reader and read time are overwritten on every call,
            // so they record the most recent reader.
            var inboundPostItem = DbContext.InboundPostItems.Find(postId);
            if (inboundPostItem.StatusId == (int)InboundPostStatusTypes.Received)
            {
                inboundPostItem.StatusId = (int)InboundPostStatusTypes.Read;
            }
            inboundPostItem.ReadByUserProfileId = user.Id;
            inboundPostItem.ReadDateTime = DateTime.UtcNow;

            DbContext.SaveChanges();
        }

        /// <summary>
        /// Mark Inbound Post Item as read.
        /// </summary>
        /// <param name="urn">Inbound Post Item Unique number reference</param>
        /// <param name="user">UserProfile</param>
        public void MarkAsRead(string urn, UserProfile user)
        {
            // Same as the id overload, but finds the item by its unique number reference.
            var inboundPostItem = DbContext.InboundPostItems.FirstOrDefault(ib => ib.UniqueNumberReference == urn);
            if (inboundPostItem.StatusId == (int)InboundPostStatusTypes.Received)
            {
                inboundPostItem.StatusId = (int)InboundPostStatusTypes.Read;
            }
            inboundPostItem.ReadByUserProfileId = user.Id;
            inboundPostItem.ReadDateTime = DateTime.UtcNow;

            DbContext.SaveChanges();
        }

        /// <summary>
        /// Each id is a Base64 string that decodes to the numeric item id. For each item, the code
        /// removes its shares first, then writes a refund if the item was paid, then removes the
        /// balance rows linked to the item, and only then removes the item.
        /// </summary>
        public void Delete(string[] itemIds)
        {
            foreach (var itemId in itemIds)
            {
                // A string that does not decode to an integer makes int.Parse throw. Items handled
                // earlier in the loop have already been partly saved by the inner SaveChanges
                // calls.
                var _itemId = int.Parse(StringHelper.Base64Decode(itemId));
                var shares = DbContext.InboundPostItemShares.Where(x => x.InboundPostItemId == _itemId).ToList();
                foreach (var share in shares)
                {
                    DbContext.InboundPostItemShares.Remove(share);
                }

                var inboundItem = DbContext.InboundPostItems.Find(_itemId);
                Organization organization = organisationManager.GetOrganisationById(inboundItem.OrganizationId);
                if (inboundItem != null && inboundItem.IsPaid)
                {
                    // The refund credits AmountWithVAT, the VAT-inclusive amount that was charged,
                    // and records the organisation administrator as the acting user. InboundItemId
                    // is left unset, so the cleanup step below, which matches on that column, does
                    // not delete this refund.
                    BalanceHistory balanceHistory = new BalanceHistory()
                    {
                        OrganizationId = inboundItem.OrganizationId,
                        TransactionAmount = inboundItem.AmountWithVAT,
                        TransactionTypeId = (int)ElnoLix.Utilities.Enums.TransactionTypes.Credit,
                        TransactionDate = DateTime.UtcNow,
                        UserProfileId = organization.AdministratorUserProfile_Id,
                        Reason = "Delete inbound item " + inboundItem.UniqueNumberReference,
                    };

                    DbContext.BalanceHistories.Add(balanceHistory);
                    DbContext.SaveChanges();
                }
                // Removes the debit rows tied to this item, such as the "Original item requested."
                // entries from RequestOriginals.
                var balanceHistories = DbContext.BalanceHistories.Where(x => x.InboundItemId == inboundItem.Id).ToList();
                foreach (var bh in balanceHistories)
                {
                    DbContext.BalanceHistories.Remove(bh);
                }
                DbContext.SaveChanges();
                DbContext.InboundPostItems.Remove(inboundItem);
            }

            // Commits the item removals, which are only staged inside the loop.
            DbContext.SaveChanges();
        }

        /// <summary>
        /// Approves only items in AwaitingApproval that already have an organisation. An unassigned
        /// item has to go through AssignInboundItem before it can be approved here.
        /// </summary>
        public void Approve(string[] itemIds)
        {
            foreach (var itemId in itemIds)
            {
                var _itemId = int.Parse(StringHelper.Base64Decode(itemId));
                var inboundItem = DbContext.InboundPostItems.Find(_itemId);
                if (inboundItem.StatusId == (int)ElnoLix.Utilities.Enums.InboundPostStatusTypes.AwaitingApproval && inboundItem.OrganizationId.HasValue)
                {
                    inboundItem.StatusId = (int)ElnoLix.Utilities.Enums.InboundPostStatusTypes.Received;
                    DbContext.Entry(inboundItem).State = System.Data.Entity.EntityState.Modified;
                    // The status change is saved before InboundPostItemApproved runs. That method
                    // shares the item, charges the account and marks it paid, and each of those
                    // steps saves on its own.
                    DbContext.SaveChanges();

                    InboundPostItemApproved(inboundItem);
                }
            }
        }

        /// <summary>
        /// Mark as unread selected inbound post items.
        /// </summary>
        /// <param name="selecteditems"></param>
        /// <param name="userProfileId">Current user profile id.</param>
        /// <returns></returns>
        public string MarkAsUnread(string[] selecteditems, Guid userProfileId)
        {
            // The caller's organisation limits both phases below to items owned by that
            // organisation.
            var organisationId = DbContext.UserProfiles.Find(userProfileId).OrganizationId;

            // Fetch Send items with status Read and belonging to the organisation.
            var postItems = selecteditems.Select(id =>
            {
                var postId = int.Parse(StringHelper.Base64Decode(id));
                return DbContext.InboundPostItems.Find(postId);
            }).Where(item => item.StatusId == (int)InboundPostStatusTypes.Read && item.OrganizationId == organisationId).Where(item => item != null).ToList();

            if (postItems.Any())
            {
                foreach (var postItem in postItems)
                {
                    postItem.StatusId = (int)InboundPostStatusTypes.Received;
                    postItem.ReadByUserProfileId = null;
                }
            }
            else
            {
                // This phase runs only when the first phase found nothing. It resets the caller's
                // own read shares on items that are still below OriginalRequested, so one call
                // changes either item statuses or share flags, never both.
                var shareItems = selecteditems.Select(id =>
                {
                    var postId = int.Parse(StringHelper.Base64Decode(id));
                    return DbContext.InboundPostItemShares.FirstOrDefault(x => x.InboundPostItemId == postId && x.SharedWithUserProfileId == userProfileId);
                }).Where(item => item != null && item.IsRead && item.InboundPostItem.StatusId < (int)InboundPostStatusTypes.OriginalRequested && item.InboundPostItem.OrganizationId == organisationId).ToList();

                if (!shareItems.Any())
                {
                    return "No items eligible for marking as Unread are selected. The items are already in one of the following statuses Original Requested, Received, or Original Retrieved.";
                }

                foreach (var item in shareItems)
                {
                    item.IsRead = false;
                }
            }

            DbContext.SaveChanges();

            // An empty string means success. A non-empty string is a message for the user.
            return "";
        }

        /// <summary>
        /// Update the Inbound Post Item.
        /// </summary>
        /// <param name="model"></param>
        public void Update(InboundPostItemModel model)
        {
            // Copies only the four fields a user may edit. Status, cost, links and file names stay
            // as they are.
            var itemToBeChanged = DbContext.InboundPostItems.FirstOrDefault(ib => ib.Id == model.Id);

            itemToBeChanged.Notes = model.Notes;
            itemToBeChanged.ShortDescription = model.ShortDescription;
            itemToBeChanged.Reference = model.Reference;
            itemToBeChanged.Sender = model.Sender;

            DbContext.SaveChanges();
        }

        /// <summary>
        /// Check for new inbound Post Items and add them in the DB and delete them from the S3.
        /// </summary>
        public void CheckForNewPost()
        {
            // Keeps only top-level keys. Files that ProcessErrorFile moved under "error/" contain
            // a slash, so later runs do not pick them up again.
            var filesInBucket = s3StorageManager.GetFilesInBucket(amazonBucketInboundScanned).Where(x => !x.Contains("/"));

            // There is no per-file catch, so an exception from one file ends the loop. Files not
            // yet processed stay in the scanned bucket and are seen on the next call.
            foreach (var file in filesInBucket)
            {

                logger.LogInfo("Processing " + file);

                ProcessNewInbound(file);
            }
        }

        /// <summary>
        /// Get all Inbound Split Post Items. Start the Split logic and update the corresponding split flags.
        /// </summary>
        public void CheckForSplits()
        {
            // Splits move SplitReceived → SplitInProgress → SplitCompleted, or to Failed. Only
            // SplitReceived rows are picked up, so Failed items are never retried here.
            var inboundSplits = DbContext.InboundPostItems.Where(ib => ib.SplitStatusId == (int)InboundSplitStatusTypes.SplitReceived).ToList();
            foreach (var inboundSplit in inboundSplits)
            {
                // Checks the database again for each row, so a row whose status changed since the
                // list was loaded is skipped. An item with an empty Reference is also skipped and
                // stays SplitReceived, because DoSplitAndUpload builds output file names from
                // Reference.
                if (DbContext.InboundPostItems.Any(ib => ib.Id == inboundSplit.Id && ib.SplitStatusId == (int)InboundSplitStatusTypes.SplitReceived && !string.IsNullOrEmpty(ib.Reference)))
                {
                    // Change the SplitStatus only if the split is Received. Also updatedDateTime gets updated.
                    inboundSplit.SplitStatusId = (int)InboundSplitStatusTypes.SplitInProgress;
                    // SplitInProgress is saved before the work starts, so a second run that starts
                    // meanwhile no longer sees this item as SplitReceived.
                    DbContext.SaveChanges();

                    try
                    {
                        // Calling the Split Logic.
                        StartSplit(inboundSplit);

                        // Update the inbound post item line after the split is done.
                        inboundSplit.SplitStatusId = (int)InboundSplitStatusTypes.SplitCompleted;
                        DbContext.SaveChanges();
                    }
                    catch (Exception exception)
                    {
                        // Whatever StartSplit throws, such as missing upload settings from
                        // UploadToConfiguredS3, ends up here. Files already uploaded for earlier
                        // splits stay in the target bucket.
                        logger.LogError("Error during Inbound Split - " + inboundSplit.UniqueNumberReference, exception);

                        // Error while creating splits.
                        inboundSplit.SplitStatusId = (int)InboundSplitStatusTypes.Failed;
                        DbContext.SaveChanges();
                    }
                }
            }
        }

        public void NotifyInboundCaseHandlers()
        {
            // The working-day check uses the UTC date, while the hour window uses server local
            // time.
            var localTime = DateTime.Now;
            if (!IsWorkingDay(Holidays, DateTime.UtcNow) || !(CaseHandlerEmailNotificationStartHour < localTime.Hour && localTime.Hour < CaseHandlerEmailNotificationEndHour))
            {
                return;
            }
            // Left-joins shares so items with no share still appear. An item qualifies if it is
            // visible, is linked to a sent item, and is either still Received or has an unread,
            // non-deleted share.
            var inboundPostItems = (from inboundPostItem in DbContext.InboundPostItems
                                    join share in DbContext.InboundPostItemShares on inboundPostItem.Id equals share.InboundPostItemId into inboundPostItemShare
                                    from share in inboundPostItemShare.DefaultIfEmpty()
                                    where inboundPostItem.StatusId > (int)ElnoLix.Utilities.Enums.InboundPostStatusTypes.AwaitingApproval
                                    && (!inboundPostItem.IsSplitItem || inboundPostItem.SplitStatusId >= (int)ElnoLix.Utilities.Enums.InboundSplitStatusTypes.SplitCompleted)
                                    where inboundPostItem.PostItemId != null
                                    && (share == null || !share.IsDeleted)
                                    && (inboundPostItem.StatusId == (int)ElnoLix.Utilities.Enums.InboundPostStatusTypes.Received || (share != null && !share.IsRead))
                                    select inboundPostItem).Distinct().ToList();
            // NotifyCaseHandler sets LastCaseHandlerNotificationSent on the handler's tracked
            // entity, so if several items point to the same handler in one run, that handler gets
            // at most one mail.
            foreach (var inboundItem in inboundPostItems)
            {
                var postItem = DbContext.PostItems.Find(inboundItem.PostItemId);
                NotifyCaseHandler(inboundItem, postItem);
            }
        }

        /// <summary>
        /// Check and see if user has inbound access.
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public bool HasInboundAccess(UserProfile user)
        {
            // The permission is a nullable bool, and null counts as no access.
            return user.Permission.InboundPost != null && (bool)user.Permission.InboundPost;
        }

        /// <summary>
        /// Check and see if user has inbound or shared inbound access.
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public bool HasInboundOrSharedAccess(UserProfile user)
        {
            var hasInboundAccess = HasInboundAccess(user);

            //if the user has no inbound access we check if the user has any share access
            if (!hasInboundAccess)
            {
                // A user without inbound permission still counts as having access if at least one
                // item is shared with them.
                hasInboundAccess = inboundPostItemShareManager.GetAllForUser(user.Id, false).Any();
            }

            return hasInboundAccess;
        }

        /// <summary>
        /// Check and see if user has inbound or shared inbound access to an item.
        /// </summary>
        /// <param name="user">UserProfile.</param>
        /// <param name="urn">Inbound item unique reference number.</param>
        /// <returns></returns>
        public bool HasInboundOrSharedAccessToItem(UserProfile user, string urn)
        {
            bool hasAccess = false;

            var hasInboundAccess = HasInboundAccess(user);
            // The URN is turned into an id first, and the check then works like the int overload.
            var itemId = DbContext.InboundPostItems.FirstOrDefault(x => x.UniqueNumberReference == urn).Id;
            if (hasInboundAccess)
            {
                // Users with inbound permission reach an item only if it belongs to their
                // organisation. A share does not widen that for them, because the share path runs
                // only for users without the permission.
                hasAccess = GetById(itemId).OrganizationId == user.OrganizationId;
            }
            else
            {
                //if the user has no inbound access we check if the user has any share access
                hasAccess = inboundPostItemShareManager.GetAllForItem(itemId, false).Any(item => item.SharedWithUserProfileId == user.Id);
            }

            return hasAccess;
        }

        public InboundPostItemModel GetByPdfKey(string pdfKey)
        {
            // DocumentFileName holds the storage key that AddTimestamp returned, so this finds an
            // item by the key of its stored PDF.
            var inboundItem = DbContext.InboundPostItems.FirstOrDefault(ib => ib.DocumentFileName == pdfKey);
            return GetMappedObject(inboundItem);
        }

        /// <summary>
        /// Check and see if user has inbound or shared inbound access to an item.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public bool HasInboundOrSharedAccessToItem(UserProfile user, int itemId)
        {
            bool hasAccess = false;

            var hasInboundAccess = HasInboundAccess(user);
            if (hasInboundAccess)
            {
                hasAccess = GetById(itemId).OrganizationId == user.OrganizationId;
            }
            else
            {
                //if the user has no inbound access we check if the user has any share access
                hasAccess = inboundPostItemShareManager.GetAllForItem(itemId, false).Any(item => item.SharedWithUserProfileId == user.Id);
            }
            return hasAccess;
        }
        /// <summary>
        /// Share the selected items with Support.
        /// </summary>
        /// <param name="selectedPostItems">Ids of the inbound items to be shared with Support.</param>
        /// <param name="currentUser">Current UserProfile.</param>
        /// <param name="minutes">Number of minutes for the share to be active.</param>
        public void ShareItemsWithSupport(String[] selectedPostItems, UserProfile currentUser, int? minutes = null)
        {
            // With no minutes given, the share length comes from ShareInterval on the first
            // Configuration row.
            if (minutes == null)
            {
                minutes = DbContext.Configurations.First().ShareInterval;
            }

            var userProfileId = currentUser.Id;
            var startDateTime = DateTime.UtcNow;
            // Every item in this call gets the same end time. For example, 30 minutes at 10:00 UTC
            // gives 10:30 UTC, and GetSharedItems lists the items until then.
            var endDateTime = startDateTime.AddMinutes(minutes.Value);

            foreach (var selectedItem in selectedPostItems)
            {
                var itemId = int.Parse(StringHelper.Base64Decode(selectedItem));

                var inboundItem = DbContext.InboundPostItems.Find(itemId);

                // Items belonging to another organisation are skipped without any message.
                if (inboundItem.OrganizationId != currentUser.OrganizationId)
                {
                    continue;
                }

                // Sharing an item again replaces its sharer and end time, so the new end may be
                // earlier than the old one. The original CreatedDate is kept.
                if (inboundItem.ShareDetails != null)
                {
                    inboundItem.ShareDetails.UserId = userProfileId;
                    inboundItem.ShareDetails.EndDate = endDateTime;
                    inboundItem.ShareDetails.UpdatedDate = DateTime.UtcNow;
                }
                else
                {
                    inboundItem.ShareDetails = new ShareDetails
                    {
                        UserId = userProfileId,
                        EndDate = endDateTime,
                        CreatedDate = DateTime.UtcNow
                    };
                }
                // The share is saved before the email is built. If sending fails, the error is
                // logged, the share stays active, and the loop moves on to the next item.
                DbContext.SaveChanges();
                try
                {
                    MailMessage message = new MailMessage();
                    message.From = new MailAddress(sender);
                    message.To.Add(smptEmail);
                    message.Subject = $"{currentUser.Organization.Name}/{currentUser.Organization.AccountNumber} has shared an inbound item with Support";
                    // The share time appears in the server's local time, while the stored dates
                    // are in UTC.
                    message.Body =
                            $@"<!DOCTYPE html><html><head><meta name='viewport' content='width=device-width' /></head><body><div class='' style='padding: 15px;line-height: 24px;text-align: left;margin: 0;'>
                                  <p>Hello Support Team.<br /><br />
                                  At {startDateTime.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss")} {currentUser.FirstName} {currentUser.LastName} from {currentUser.Organization.Name} / {currentUser.Organization.AccountNumber} has shared item {inboundItem.UniqueNumberReference} with you as they need some assistance.<br />
                                  <br />
                                  Please review and contact them on <br />
                                  Email: {currentUser.Email} <br />
                                  Mobile Phone: {currentUser.MobilePhone} <br />
                                  Office Phone: {currentUser.OfficePhone} <br />  
                                  <br />Thanks</p>";
                    message.IsBodyHtml = true;
                    emailManager.Send(message);
                }
                catch (Exception exception)
                {
                    logger.LogError("Error", exception);
                    continue;
                }
            }
            DbContext.SaveChanges();
        }

        /// <summary>
        /// Charge Account for selected Inbound Item
        /// </summary>
        /// <param name="inboundItemId">Inbound Item Id</param>
        /// <returns>Has Balance</returns>
        public bool ChargeAccountForItem(int inboundItemId)
        {
            // Looks up the entity and calls the overload, which marks paid the item's own Id
            // because no separate id is passed.
            var inboundItem = DbContext.InboundPostItems.Where(ib => ib.Id == inboundItemId).FirstOrDefault();
            return ChargeAccountForItem(inboundItem, null);
        }

        /// <summary>
        /// Charge Account for selected Inbound Item
        /// </summary>
        /// <param name="newInboundItem">Inbound Item</param>
        /// <returns>Has Balance</returns>
        public bool ChargeAccountForItem(InboundPostItem newInboundItem, int? itemId)
        {
            // An item with no organisation, such as an A9999999 file whose sender could not be
            // found, is never charged, and the method returns false.
            if (!newInboundItem.OrganizationId.HasValue)
            {
                return false;
            }

            var hasBalance = accountManager.ChargeAccount(newInboundItem.OrganizationId.Value, newInboundItem);
            if (hasBalance)
            {
                // When itemId is given, it decides which row is marked paid. Otherwise the
                // entity's own Id is used.
                var id = itemId.HasValue ? itemId.Value : newInboundItem.Id;
                MarkInboundPostItemAsPaid(id);
            }
            var organization = organisationManager.GetOrganisationById(newInboundItem.OrganizationId);
            // The low-balance check runs whether or not the charge succeeded.
            statusManager.NotifyLowBalance(organization);

            return hasBalance;
        }

        public void UpdateSplitStatus(int inboundPostId, InboundSplitStatusTypes status, Guid userProfileId)
        {
            var inboundPostItem = DbContext.InboundPostItems.Find(inboundPostId);
            // The split status only moves forward by enum value. For example, a SplitReceived
            // request on an item already at SplitCompleted leaves the status alone.
            if (inboundPostItem.SplitStatusId < (int)status)
            {
                inboundPostItem.SplitStatusId = (int)status;
            }

            // These follow-ups depend only on the requested status, not on whether it was stored.
            // The admin may get an email about splits with no document type, and a split item may
            // be shared with its case handler.
            if (status == InboundSplitStatusTypes.SplitReceived)
            {
                inboundPostItem.SplitCompletedByUserProfileId = userProfileId;
                NotifyAccountAdminForUnidentifiedItems(inboundPostId);

                if (inboundPostItem.IsSplitItem)
                {
                    ShareWithCaseHandler(inboundPostItem);
                }
            }

            inboundPostItem.UpdatedDate = DateTime.UtcNow;
            DbContext.SaveChanges();
        }

        /// <summary>
        /// Request Original Items
        /// </summary>
        /// <param name="selecteditems">Items selected for which original is requested.</param>
        /// <param name="userProfile">User Profile.</param>
        /// <returns>Lists of error messages or warnings.</returns>
        public IEnumerable<string> RequestOriginals(string[] selecteditems, UserProfile userProfile)
        {
            // error holds at most one message, about items skipped for age. It is returned
            // alongside a successful request.
            string error = null;
            // An item is eligible if it belongs to the caller's organisation, is still below
            // OriginalRequested, and either this same user read it or the user has a read share of
            // it.
            var items = selecteditems.Select(id =>
            {
                var postId = int.Parse(StringHelper.Base64Decode(id));
                var item = DbContext.InboundPostItems.Find(postId);
                var shares = DbContext.InboundPostItemShares.Where(x => x.InboundPostItemId == postId);
                return new { Post = item, Shares = shares };
            }).Where(item => item.Post.OrganizationId == userProfile.OrganizationId)
            .Where(item => item.Post.StatusId < (int)InboundPostStatusTypes.OriginalRequested && (item.Post.StatusId == (int)InboundPostStatusTypes.Read && item.Post.ReadByUserProfileId == userProfile.Id || item.Shares.Any(x => x.SharedWithUserProfileId == userProfile.Id && x.IsRead)))
            .ToList();

            if (!items.Any())
            {
                return new List<string> { "All of the items that you have selected are either not read or already requested. In order to request the original file for an item it has to be read. Please note that the original file can be requested only once." };
            }

            // Items received more than 60 days ago are dropped, and a message says so. If every
            // item is that old, the list becomes empty, nothing is charged or changed, and only
            // that message is returned.
            if (items.Any(x => x.Post.CreatedDate < DateTime.UtcNow.AddDays(-60)))
            {
                error = $"We could not request all selected items.\r\nSome of your items were not requested because they were received more than 60 days ago.";
                items = items.Where(x => x.Post.CreatedDate > DateTime.UtcNow.AddDays(-60)).ToList();
            }

            var organization = DbContext.Organizations.Find(userProfile.OrganizationId);

            // itemPrice includes VAT. For example, a package price of 2.00 with VAT at 20 gives
            // 2.40 per item, so three items cost 7.20.
            var itemPrice = CalculateTotalAmountWithVAT(organization.Package.PackageSpec.InboundRequestOriginalPrice);
            var totalPrice = itemPrice * items.Count();

            // The automatic top-up is tried before the balance is read, so a successful top-up can
            // cover this order. The organisation is then loaded again before use.
            paymentManager.TryAutoTopUp(organization.Id);
            organization = DbContext.Organizations.Find(organization.Id);
            var balance = balanceManager.GetOrganisationBalance(organization.Id);

            if (balance < totalPrice)
            {
                // The "Insufficient funds" notice is added only if none with that title already
                // exists among the user's notifications, so repeated attempts do not stack
                // notices.
                var notifications = notificationManager
                        .GetAllNotifications(organization.Id, userProfile.Id)
                        .Where(n => n.Title == "Insufficient funds");
                if (!notifications.Any())
                {
                    notificationManager.Addnotification(new NotificationModel()
                    {
                        CreatedDate = DateTime.UtcNow,
                        Title = "Insufficient funds",
                        Description = "There are insufficient funds to process your order. Please top up",
                        Dismissable = true,
                        NotificationTypeId = (int)ElnoLix.Utilities.Enums.NotificationTypes.TopUpBalance,
                        StartDate = DateTime.UtcNow,
                        ExpiryDate = DateTime.UtcNow.AddDays(notificationDays),
                        OrganizationId = organization.Id,
                        UserProfileId = null,
                    });
                }

                var warning = new List<string>
                {
                    $"There are insufficient funds to process your order. Please top up.",
                    $"The amount needed to request the original files is {String.Format("{0:C}", totalPrice)}.",
                };

                // Nothing has been charged or changed when this warning is returned.
                return warning;
            }

            foreach (var item in items)
            {
                // One debit row per item, each linked by InboundItemId, so that Delete later
                // removes them with the item.
                var balanceHistory = new BalanceHistory()
                {
                    OrganizationId = item.Post.OrganizationId,
                    TransactionDate = DateTime.UtcNow,
                    TransactionTypeId = (int)ElnoLix.Utilities.Enums.TransactionTypes.Debit,
                    TransactionAmount = itemPrice,
                    InboundItemId = item.Post.Id,
                    UserProfileId = userProfile.Id,
                    Reason = "Original item requested.",
                };
                DbContext.BalanceHistories.Add(balanceHistory);
            }

            // The debits are saved before the statuses change. The low-balance notice then sees
            // the reduced balance.
            DbContext.SaveChanges();

            statusManager.NotifyLowBalance(organization);

            var originalRequested = DateTime.UtcNow;
            foreach (var post in items.Select(x => x.Post))
            {
                post.StatusId = (int)InboundPostStatusTypes.OriginalRequested;
                post.OriginalRequestedByUserProfileId = userProfile.Id;
                post.OriginalRequestedDateTime = originalRequested;
                // Cost grows by the price before VAT, and AmountWithVAT is recalculated from the
                // new total. For example, a cost of 1.50 plus 2.00 gives 3.50, which is 4.20 with
                // VAT at 20.
                post.Cost += organization.Package.PackageSpec.InboundRequestOriginalPrice;
                post.AmountWithVAT = CalculateTotalAmountWithVAT(post.Cost);
                post.UpdatedDate = originalRequested;
            }

            DbContext.SaveChanges();

            logger.LogInfo($"Original files were requested for inbound items. Inbound item Ids: {JsonConvert.SerializeObject(items.Select(x => x.Post.Id).ToList())}. The total price is: {totalPrice}. Requested by UserProfileId: {userProfile.Id}");

            return error == null ? new List<string>() : new List<string> { error };
        }

        /// <summary>
        /// Mark as Retrived Selected Original Items
        /// </summary>
        /// <param name="selecteditems">Items selected for which original is retrieved.</param>
        /// <param name="userProfile">User Profile.</param>
        /// <returns>Lists of error messages or warnings.</returns>
        public IEnumerable<string> MarkAsRetrieved(string[] selecteditems, UserProfile userProfile)
        {
            // Only items in OriginalRequested are kept. Every other selected id is ignored.
            var items = selecteditems.Select(id =>
            {
                var postId = int.Parse(StringHelper.Base64Decode(id));
                return DbContext.InboundPostItems.Find(postId);
            }).Where(item => item.StatusId == (int)InboundPostStatusTypes.OriginalRequested)
            .ToList();

            if (!items.Any())
            {
                return new List<string> { "None of the items that you have selected are in status Original Requested. In order to change the status to Original Retrieved and item has to be in status Original Requested." };
            }

            var currentDate = DateTime.UtcNow;
            foreach (var item in items)
            {
                item.StatusId = (int)InboundPostStatusTypes.OriginalRetrieved;
                item.UpdatedDate = currentDate;
                item.OriginalRetrievedByUserProfileId = userProfile.Id;
                item.OriginalRetrievedDateTime = currentDate;
            }

            // The new statuses are saved before any email is sent, so a failed send leaves the
            // items in OriginalRetrieved.
            DbContext.SaveChanges();

            logger.LogInfo("Original files were retrieved for inbound items. Inbound item Ids: " + JsonConvert.SerializeObject(items.Select(x => x.Id).ToList()));

            foreach (var item in items)
            {
                // Each email goes to the user stored by RequestOriginals as the one who requested
                // the original.
                var originalRequestedBy = item.OriginalRequestedByUserProfile;

                MailMessage message = new MailMessage();
                message.From = new MailAddress(sender);
                message.To.Add(originalRequestedBy.Email);
                message.Subject = "Original file has been retrieved";
                message.Body =
                        $@"<!DOCTYPE html><html><head><meta name='viewport' content='width=device-width' /></head><body><div class='' style='padding: 15px;line-height: 24px;text-align: left;margin: 0;'>
                                <p>Hello {originalRequestedBy.FirstName} {originalRequestedBy.LastName},<br /><br />
                                The original file for {item.UniqueNumberReference} has been retrieved and will be dispatched with your weekly forwarded post.<br /><br />
                                Best wishes, 
                                <br />
                                <br />
                                Elnolix Support Team";
                message.IsBodyHtml = true;
                emailManager.Send(message);
            }

            return new List<string> { };
        }

        /// <summary>
        /// Get Original Requests.
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="maxItemsDisplayed"></param>
        /// <returns></returns>
        public IQueryable<InboundPostItemModel> GetOriginalRequests(DateTime? startDate, DateTime? endDate, int maxItemsDisplayed)
        {
            // Returns both stages of the original-file process. Rows are grouped by status value
            // and, within each status, sorted by the oldest request first.
            var query = DbContext.InboundPostItems
                        .Where(inboundPostItem => (inboundPostItem.StatusId == (int)ElnoLix.Utilities.Enums.InboundPostStatusTypes.OriginalRequested || inboundPostItem.StatusId == (int)ElnoLix.Utilities.Enums.InboundPostStatusTypes.OriginalRetrieved) && (startDate == null || inboundPostItem.CreatedDate >= startDate) && (endDate == null || inboundPostItem.CreatedDate < endDate))
                        .OrderBy(inboundPostItem => inboundPostItem.StatusId)
                        .ThenBy(inboundPostItem => inboundPostItem.OriginalRequestedDateTime);
            return ElnolixAutomapperWrapper.To<InboundPostItemModel>(query.Take(maxItemsDisplayed));
        }

        /// <summary>
        /// Get Invalid Split Inbound Post Items
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="maxItemsDisplayed"></param>
        /// <returns></returns>
        public IQueryable<InboundPostItemModel> GetSplitItems(DateTime? startDate, DateTime? endDate, int maxItemsDisplayed)
        {
            // Returns split items whose split has not finished, meaning it is NotStarted or
            // SplitInProgress. Items that reached SplitReceived, SplitCompleted or Failed are left
            // out.
            var query =
            DbContext.InboundPostItems
            .Where(inboundPostItem => inboundPostItem.StatusId > (int)ElnoLix.Utilities.Enums.InboundPostStatusTypes.AwaitingApproval && inboundPostItem.IsSplitItem && (inboundPostItem.SplitStatusId == (int)ElnoLix.Utilities.Enums.InboundSplitStatusTypes.NotStarted || inboundPostItem.SplitStatusId == (int)ElnoLix.Utilities.Enums.InboundSplitStatusTypes.SplitInProgress) && (startDate == null || inboundPostItem.CreatedDate >= startDate) && (endDate == null || inboundPostItem.CreatedDate < endDate))
            .OrderBy(inboundPostItem => inboundPostItem.StatusId)
            .ThenBy(inboundPostItem => inboundPostItem.OriginalRequestedDateTime);

            return ElnolixAutomapperWrapper.To<InboundPostItemModel>(query.Take(maxItemsDisplayed));
        }

        /// <summary>
        /// Get All Invalid IV - Items in status "Invalid".
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="maxItemsDisplayed"></param>
        /// <returns></returns>
        public IQueryable<InboundPostItemModel> GetExceptions(DateTime? startDate, DateTime? endDate, int maxItemsDisplayed)
        {
            // Returns the items ProcessNewInbound could not tie to one organisation. They are
            // listed oldest first and stay here until AssignInboundItem and Approve move them on.
            var query =
            DbContext.InboundPostItems
            .Where(inboundPostItem => inboundPostItem.StatusId == (int)ElnoLix.Utilities.Enums.InboundPostStatusTypes.AwaitingApproval && (startDate == null || inboundPostItem.CreatedDate >= startDate) && (endDate == null || inboundPostItem.CreatedDate < endDate))
            .OrderBy(inboundPostItem => inboundPostItem.CreatedDate);

            return ElnolixAutomapperWrapper.To<InboundPostItemModel>(query.Take(maxItemsDisplayed));
        }

        /// <summary>
        /// Update the Split Start and End Date Time
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="startDateTime"></param>
        /// <param name="endDateTime"></param>
        public void UpdateSplitStartAndEndDateTime(int itemId, DateTime startDateTime, DateTime? endDateTime)
        {
            // The start time is set only once, by the first call. The end time is overwritten on
            // every call and can be reset to null.
            var itemToBeChanged = DbContext.InboundPostItems.FirstOrDefault(ib => ib.Id == itemId);
            if (!itemToBeChanged.SplitStartDateTime.HasValue)
            {
                itemToBeChanged.SplitStartDateTime = startDateTime;
            }

            itemToBeChanged.SplitEndDateTime = endDateTime;
            DbContext.Entry(itemToBeChanged).State = System.Data.Entity.EntityState.Modified;

            DbContext.SaveChanges();
        }

        /// <summary>
        /// Add a timestamp to the PDF file and upload it to the Amazon S3.
        /// </summary>
        /// <param name="file">Pdf file</param>
        /// <param name="amazonBucket">Amazon bucket name</param>
        /// <returns></returns>
        private string AddTimestamp(string file, string amazonBucket)
        {
            if (!Directory.Exists(TemporaryFolder))
            {
                Directory.CreateDirectory(TemporaryFolder);
            }

            // A new GUID name avoids clashes in the scratch folder when several files are
            // processed.
            var fileId = Guid.NewGuid().ToString() + ".pdf";
            var filePath = Path.Combine(TemporaryFolder, fileId);

            //download file to local disk
            if (s3StorageManager.DownloadFile(file, amazonBucket, filePath))
            {
                //add timestamp
                pdfManipulator.AddText(filePath, 1,
                    "Opened and scanned: " + DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss tt"), "Arial", 10, 0, "#cd2316",
                    17.64m, 17.64m, true);
            }

            //upload file to S3
            var s3FileKey = s3StorageManager.UploadFile(filePath, amazonBucket, ".pdf", false);

            //delete file from original bucket
            s3StorageManager.DeleteFile(file, amazonBucket);

            //delete local copy of the file
            try
            {
                File.Delete(filePath);
            }
            catch (Exception exception)
            {
                logger.LogError("Error deleting file", exception);
            }

            return s3FileKey;
        }

        /// <summary>
        /// The account number is the text before the first underscore. For example, "ABC_001.pdf"
        /// gives "ABC", and a name without an underscore goes to the error folder.
        /// </summary>
        private void ProcessNewInbound(string file)
        {
            if (file.IndexOf("_") == -1)
            {
                ProcessErrorFile(file, "Invalid PDF Filename");
                return;
            }

            var acctno = file.Substring(0, file.IndexOf("_"));
            // The barcode has to be read before MoveFile, because GetPostItemUrn downloads from
            // the scanned bucket.
            var postItemUrn = GetPostItemUrn(file);
            // The same URN is looked up in live and archived sent items. Both ids are kept,
            // because either one can link the item.
            var postItem = !string.IsNullOrWhiteSpace(postItemUrn) ? DbContext.PostItems.FirstOrDefault(x => x.UniqueNumberReference == postItemUrn) : null;
            var archivePostItem = !string.IsNullOrWhiteSpace(postItemUrn) ? DbContext.ArchivedPostItems.FirstOrDefault(x => x.UniqueNumberReference == postItemUrn) : null;
            int? postItemId = postItem?.Id;
            int? archivePostItemId = archivePostItem?.Id;

            OrganizationModel org = null;
            var isDRE = false;
            // For the A9999999 prefix, the organisation comes from whoever posted the linked sent
            // item. It may stay null, and processing still continues.
            if (acctno != "A9999999")
            {
                org = accountManager.GetOrganizationByAccountNumber(acctno);
            }
            else
            {
                isDRE = true;
                org = GetDREOrganisation(postItemId, archivePostItemId);
            }

            if (org == null && !isDRE)
            {
                ProcessErrorFile(file, "Invalid Account");
                return;
            }

            s3StorageManager.MoveFile(file, amazonBucketInboundScanned, amazonBucketInbound);

            // AddTimestamp works on the inbound bucket, where MoveFile has just placed the file.
            var s3FileKey = AddTimestamp(file, amazonBucketInbound);

            var newInboundItem = GetInboundDetails(s3FileKey, org, file, postItemId, archivePostItemId, isDRE);

            if (org != null)
            {
                //check if the document is a split and add the rulesets
                var rulesResult = inboundPostRulesManager.ProcessRules(file, org.Id);

                newInboundItem.IsSplitItem = rulesResult.IsSplitItem;
                if (rulesResult.IsSplitItem)
                {
                    newInboundItem.SplitStatusId = (int)InboundSplitStatusTypes.NotStarted;
                }

                newInboundItem.DocumentRules = rulesResult.RuleIds.Select(ruleId => DbContext.DocumentRules.First(d => d.Id == ruleId)).ToList();
            }

            if (postItem != null)
            {
                // Sender and Reference are filled from the linked live sent item. Reference is
                // what CheckForSplits requires before a split can run.
                newInboundItem.Sender = postItem.Recipient?.Trim();
                newInboundItem.Reference = postItem.ExtractedData.FirstOrDefault(x => x.FieldName == @"Case ID")?.Value?.Trim();
            }

            if (postItem != null || archivePostItem != null)
            {
                // Compares the organisation from the file name with the organisation of the linked
                // item's sender. For example, if the prefix resolves to organisation 5 but the
                // linked batch belongs to organisation 7, the item waits for approval.
                var inboundOrganisationId = postItem == null ? (int?)archivePostItem?.ArchivedPostBatch.UserProfile.OrganizationId : postItem.PostBatch.UserProfile.OrganizationId;
                if (newInboundItem.OrganizationId != inboundOrganisationId)
                {
                    newInboundItem.StatusId = (int)InboundPostStatusTypes.AwaitingApproval; // Created the inbound with an invalid PostLink™
                }
            }
            else if (isDRE)
            {
                newInboundItem.StatusId = (int)InboundPostStatusTypes.AwaitingApproval; // Could not link the item with a PostLink™
            }

            // The row is inserted before approval because the approval steps need its Id.
            var newInboundItemId = CreateInboundPostItem(newInboundItem);

            // An item that did not land in AwaitingApproval is shared and charged immediately. A
            // held item goes through the same steps later, when Approve is called.
            if (newInboundItem.StatusId != (int)InboundPostStatusTypes.AwaitingApproval)
            {
                var inboundPostItem = DbContext.InboundPostItems.Find(newInboundItemId);
                InboundPostItemApproved(inboundPostItem);
            }
        }

        /// <summary>
        /// Runs in this order: share a split item with its case handler, charge the account and
        /// mark the item paid, then share an A9999999 item with the people who sent it.
        /// </summary>
        private void InboundPostItemApproved(InboundPostItem inboundPostItem)
        {
            if (inboundPostItem.IsSplitItem)
            {
                ShareWithCaseHandler(inboundPostItem);
            }

            ChargeAccountForItem(inboundPostItem, inboundPostItem.Id);

            if (inboundPostItem.IsDRE)
            {
                if (inboundPostItem.PostItem != null)
                {
                    // For A9999999 items, the user who posted the linked batch receives the item.
                    // Shares are sent in the name of the organisation administrator.
                    var recipientDRE = DbContext.UserProfiles.FirstOrDefault(x => x.Id == inboundPostItem.PostItem.PostBatch.PostedByUserProfileId);
                    var organization = DbContext.Organizations.FirstOrDefault(x => x.Id == inboundPostItem.OrganizationId);
                    var userFrom = ElnolixAutomapperWrapper.To<UserProfileModel>(DbContext.UserProfiles.Find(organization.AdministratorUserProfile_Id));
                    // For a team box, every other member of the poster's teams on that box who
                    // lacks inbound permission is invited. Members with the permission already see
                    // the item through the organisation lists.
                    if (inboundPostItem.PostItem.PostBatch.PostBox.IsTeamBox)
                    {
                        var teamsWithUser = inboundPostItem.PostItem.PostBatch.PostBox.Teams.Select(x => x.Team).Where(x => x.TeamMembers.Any(tm => tm.UserProfileId == recipientDRE.Id));
                        var teamMembers = teamsWithUser.SelectMany(x => x.TeamMembers).Distinct();
                        var otherTeamMembers = teamMembers.Where(x => x.UserProfileId != recipientDRE.Id);
                        var inviteteUsers = otherTeamMembers.Select(x => x.UserProfile).Where(x => x.Permission.InboundPost.GetValueOrDefault(false) == false).Select(x => x.Id).ToList();
                        inboundPostItemShareManager.ShareUnshareWithUsers(inboundPostItem.Id, inviteteUsers.ToArray(), userFrom, ShareTypes.ShareInbound);
                    }
                    // The poster also gets a share only when they lack inbound permission.
                    if (recipientDRE.Permission.InboundPost.GetValueOrDefault(false) == false)
                    {
                        inboundPostItemShareManager.ShareUnshareWithUsers(inboundPostItem.Id, new Guid[] { recipientDRE.Id }, userFrom, ShareTypes.ShareInbound);
                    }
                }
            }
        }

        /// <summary>
        /// Without a linked sent item there is no case handler to find, so the administrator is
        /// told the pack is unidentified.
        /// </summary>
        private void ShareWithCaseHandler(InboundPostItem inboundItem)
        {
            // Check if there is a Case Handler.
            if (inboundItem.PostItem == null)
            {
                NotifyAccountAdminForUnidentifiedPack(inboundItem.Id);

                return;
            }

            // The case handler's address is the "Case Handler" field extracted from the sent item.
            var caseHandlerEmail = inboundItem.PostItem.ExtractedData.FirstOrDefault(x => x.FieldName == "Case Handler")?.Value?.Trim();
            if (IsValidEmail(caseHandlerEmail))
            {
                // The email is matched case-insensitively. A share is made only for a user in the
                // same organisation without inbound permission, since users with it already see
                // every item. In all other cases nothing happens.
                var caseHandler = DbContext.UserProfiles.FirstOrDefault(x => x.Email.ToLower() == caseHandlerEmail.ToLower());
                if (caseHandler != null && caseHandler.OrganizationId == inboundItem.OrganizationId && !caseHandler.Permission.InboundPost.GetValueOrDefault(false))
                {
                    var organisation = DbContext.Organizations.Find(inboundItem.OrganizationId);
                    if (organisation != null)
                    {
                        var administratorId = organisation.AdministratorUserProfile_Id;
                        var administratorUser = DbContext.UserProfiles.Find(administratorId);
                        if (administratorUser != null)
                        {
                            var administrator = ElnolixAutomapperWrapper.To<UserProfileModel>(administratorUser);
                            inboundPostItemShareManager.ShareUnshareWithUsers(inboundItem.Id, new Guid[] { caseHandler.Id }, administrator, ShareTypes.ShareCase);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prefers the live sent item. The archived item is checked only when no live id was found,
        /// and null is returned when neither exists.
        /// </summary>
        private OrganizationModel GetDREOrganisation(int? postItemId, int? archivePostItemId)
        {
            OrganizationModel organzation = null;
            if (postItemId.HasValue)
            {
                var postItem = DbContext.PostItems.FirstOrDefault(x => x.Id == postItemId);
                if (postItem != null)
                {
                    var recipientDRE = DbContext.UserProfiles.FirstOrDefault(x => x.Id == postItem.PostBatch.PostedByUserProfileId);
                    organzation = accountManager.GetOrganization(recipientDRE.OrganizationId);
                }
            }
            else
            {
                var archivePostItem = DbContext.ArchivedPostItems.FirstOrDefault(x => x.Id == archivePostItemId);
                if (archivePostItem != null)
                {
                    var recipientDRE = DbContext.UserProfiles.FirstOrDefault(x => x.Id == archivePostItem.ArchivedPostBatch.PostedByUserProfileId);
                    organzation = accountManager.GetOrganization(recipientDRE.OrganizationId);
                }
            }
            return organzation;
        }

        /// <summary>
        /// Works on a scratch copy from the scanned bucket, because the caller reads the barcode
        /// before the file is moved.
        /// </summary>
        private string GetPostItemUrn(string fileId)
        {
            if (!Directory.Exists(TemporaryFolder))
            {
                Directory.CreateDirectory(TemporaryFolder);
            }

            var guid = Guid.NewGuid().ToString() + ".pdf";
            var tempFile = Path.Combine(TemporaryFolder, guid);
            s3StorageManager.DownloadFile(fileId, amazonBucketInboundScanned, tempFile);

            var barcodeConfig = ConfigurationSetting.DocumentIntegrityBarcodeConfig;

            var urnBarcode = string.Empty;

            //look for the barcode
            try
            {
                // First reads the configured barcode region. If that fails or finds nothing, the
                // whole page is scanned. Errors from either read are logged and treated as no URN.
                urnBarcode = pdfManipulator.GetPostItemUrn(tempFile, barcodeConfig.BarcodeX, barcodeConfig.BarcodeY, barcodeConfig.BarcodeWidth, barcodeConfig.BarcodeHeight);
            }
            catch (Exception exception)
            {
                logger.LogError("Error fetching PostItem URN for " + fileId, exception);
            }

            if (string.IsNullOrEmpty(urnBarcode))
            {
                //and then in the whole page
                try
                {
                    urnBarcode = pdfManipulator.GetPostItemUrnFullPageScan(tempFile);
                }
                catch (Exception exception)
                {
                    logger.LogError("Error fetching PostItem URN for " + fileId, exception);
                }
            }

            //delete local copy of the file
            try
            {
                File.Delete(tempFile);
            }
            catch (Exception exception)
            {
                logger.LogError("Error deleting file", exception);
            }

            // An empty or null result means no link, and ProcessNewInbound then skips both
            // lookups.
            return urnBarcode;
        }

        /// <summary>
        /// Notify Case Handler for unread Inbound Items.
        /// </summary>
        /// <param name="inboundItem"></param>
        /// <param name="postItem"></param>
        private void NotifyCaseHandler(InboundPostItem inboundItem, PostItem postItem)
        {
            var caseHandlerEmail = postItem.ExtractedData.FirstOrDefault(x => x.FieldName == "Case Handler")?.Value.Trim();
            if (!string.IsNullOrWhiteSpace(caseHandlerEmail) && IsValidEmail(caseHandlerEmail))
            {
                var caseHandler = DbContext.UserProfiles.FirstOrDefault(x => x.Email == caseHandlerEmail);
                if (caseHandler == null)
                {
                    return;
                }
                // For a user with inbound permission, any status above Received counts as read.
                // For anyone else, the item counts as read if their non-deleted share is marked
                // read, and no mail is sent when no such share exists.
                bool itemIsRead = false;
                if (caseHandler.Permission.InboundPost == true)
                {
                    itemIsRead = inboundItem.StatusId > (int)ElnoLix.Utilities.Enums.InboundPostStatusTypes.Received;
                }
                else
                {
                    var inboundItemShare = DbContext.InboundPostItemShares
                            .FirstOrDefault(x => x.InboundPostItemId == inboundItem.Id && x.SharedWithUserProfileId == caseHandler.Id && !x.IsDeleted);
                    if (inboundItemShare == null)
                    {
                        return;
                    }
                    itemIsRead = inboundItemShare.IsRead;
                }
                if (itemIsRead)
                {
                    return;
                }

                // Throttled per handler. For example, with a 24-hour period and a last mail sent
                // 20 hours ago, this mail is skipped even if other items are unread.
                if (caseHandler.OrganizationId == inboundItem.OrganizationId &&
                    (caseHandler.LastCaseHandlerNotificationSent == null ||
                    caseHandler.LastCaseHandlerNotificationSent < DateTime.UtcNow.AddHours(-CaseHandlerEmailNotificationPeriod)))
                {
                    //notify Case Handler
                    logger.LogInfo("Sending email notification to Case Handler " + caseHandler.Email);
                    MailMessage message = new MailMessage();
                    message.From = new MailAddress(sender);
                    message.To.Add(caseHandler.Email);
                    message.Subject = "Unread Receive items";
                    message.Body =
                            $@"<!DOCTYPE html><html><head><meta name='viewport' content='width=device-width' /></head><body><div class='' style='padding: 15px;line-height: 24px;text-align: left;margin: 0;'>
                                    <p>Hello " + caseHandler.FirstName + @" " + caseHandler.LastName + @", <br /><br />
                                    There are Receive items that you haven't read yet. Please check them at: " + environmentDomain + @"/InboundPost <br /><br />
                                    Best wishes,<br />
                                    Elnolix team</p>";
                    message.IsBodyHtml = true;
                    emailManager.Send(message);

                    // The time is stored right after sending, so later items in the same run see
                    // it and are throttled.
                    caseHandler.LastCaseHandlerNotificationSent = DateTime.UtcNow;
                    DbContext.Entry(caseHandler).State = System.Data.Entity.EntityState.Modified;
                    DbContext.SaveChanges();
                }
            }
        }

        private InboundPostItem GetInboundDetails(string pdfId, OrganizationModel org, string originalFileName, int? postItemId = null, int? archivedPostItemId = null, bool isDRE = false)
        {
            var inboundItem = new InboundPostItem();
            inboundItem.DocumentFileName = pdfId;
            inboundItem.OrganizationId = org?.Id;
            // Every new item starts as Received. ProcessNewInbound lowers it to AwaitingApproval
            // when the links do not agree.
            inboundItem.StatusId = (int)InboundPostStatusTypes.Received;
            inboundItem.OriginalFileName = originalFileName;

            inboundItem.PostItemId = postItemId;
            inboundItem.ArchivedPostItemId = archivedPostItemId;

            // The page count comes from a fresh download through the URL returned by GetFile, not
            // from the local file AddTimestamp stamped.
            var documentUrl = s3StorageManager.GetFile(pdfId, amazonBucketInbound);

            //get the number of pages by getting the file from Amazon then passing it through
            using (WebClient client = new WebClient())
            {
                var tempFile = Path.Combine(TemporaryFolder, Guid.NewGuid().ToString() + ".pdf");
                client.DownloadFile(documentUrl, tempFile);

                inboundItem.NumberOfPages = GetPageCount(tempFile);
                try
                {
                    File.Delete(tempFile);
                }
                catch { }
            }

            if (org != null)
            {
                // Price is the per-page price times the page count, plus the A9999999 surcharge.
                // For example, 0.10 × 12 pages + 0.50 = 1.70. Without an organisation, Cost keeps
                // its default.
                inboundItem.Cost = org.Package.PackageSpec.InboundPricePerPage * inboundItem.NumberOfPages;
                if (isDRE)
                {
                    inboundItem.Cost += org.Package.PackageSpec.DREReceivePrice;
                }
            }

            if (isDRE)
            {
                inboundItem.IsDRE = true;
            }

            // VAT is added to Cost in every case. For example, 1.70 becomes 2.04 with VAT at 20.
            inboundItem.AmountWithVAT = CalculateTotalAmountWithVAT(inboundItem.Cost);
            return inboundItem;
        }

        /// <summary>
        /// Get the PDF page count
        /// </summary>
        /// <param name="file">PDF file path</param>
        /// <returns>Number of pages in the PDF file</returns>
        private int GetPageCount(string file)
        {
            var numberMessage = "";
            // Any message from the manipulator makes the count 0, so the item's page charge is
            // also 0.
            var pdfInfo = pdfManipulator.GetPageCount(file, out numberMessage);
            if (!string.IsNullOrEmpty(numberMessage))
            {
                return 0;
            }
            else
            {
                return pdfInfo;
            }
        }

        /// <summary>
        /// Create new Inbound Post Item
        /// </summary>
        /// <param name="newInboundItem">Inbound Post Item to be inserted.</param>
        /// <returns>Id of the inserted Inbound Post Item.</returns>
        private int CreateInboundPostItem(InboundPostItem newInboundItem)
        {
            // The database assigns Id during SaveChanges, which is why it is read from the
            // returned entity afterwards.
            newInboundItem = DbContext.InboundPostItems.Add(newInboundItem);
            DbContext.SaveChanges();
            return newInboundItem.Id;
        }

        /// <summary>
        /// Mark InboundPost Item as Paid
        /// </summary>
        /// <param name="itemId">Inbound Item Id</param>
        private void MarkInboundPostItemAsPaid(int itemId)
        {
            var postItem = DbContext.InboundPostItems.Where(ib => ib.Id == itemId).FirstOrDefault();
            postItem.IsPaid = true;
            DbContext.InboundPostItems.AddOrUpdate(postItem);
            DbContext.SaveChanges();
        }

        /// <summary>
        /// The log text is the same for every error reason.
        /// </summary>
        private void ProcessErrorFile(string file, string errorMessage)
        {
            logger.LogInfo("Account not found for file: " + file);
            // Moves the file under "error/" and adds the reason to its name with spaces replaced.
            // For example, "X.pdf" with "Invalid Account" becomes "error/X_Invalid-Account.pdf".
            s3StorageManager.RenameFile(
                file,
                "error/" + file.Substring(0, file.IndexOf(".pdf")) + "_" + errorMessage.Replace(" ", "-") + ".pdf",
                amazonBucketInboundScanned);
        }

        /// <summary>
        /// Calculate Total Amount
        /// </summary>
        /// <param name="cost">Total Cost</param>
        /// <returns></returns>
        private decimal CalculateTotalAmountWithVAT(decimal cost)
        {
            // ConfigurationSetting.VAT is a percentage. For example, a cost of 10 with VAT at 20
            // gives 2 in VAT and 12 in total.
            decimal vatPrice = cost * (ConfigurationSetting.VAT / 100);
            decimal totalAmount = cost + vatPrice;

            return totalAmount;
        }

        /// <summary>
        /// Get Inbound Post Item mapped object.
        /// </summary>
        /// <param name="inboundPost">Inbound Post Item</param>
        /// <returns></returns>
        private InboundPostItemModel GetMappedObject(InboundPostItem inboundPost)
        {
            return base.Mapper.GetMappedObject<InboundPostItem, InboundPostItemModel>(inboundPost);
        }

        /// <summary>
        /// Get Inbound Post Items mapped list.
        /// </summary>
        /// <param name="inboundItems">Inbound Post Items collection</param>
        /// <returns></returns>
        private List<InboundPostItemModel> GetMappedList(IQueryable<InboundPostItem> inboundItems)
        {
            // Maps rows one at a time. Enumerating the query runs it against the database.
            List<InboundPostItemModel> inboundItemsList = new List<InboundPostItemModel>();

            foreach (var item in inboundItems)
            {
                InboundPostItemModel inboundItem = GetMappedObject(item);
                inboundItemsList.Add(inboundItem);
            }
            return inboundItemsList;
        }

        /// <summary>
        /// Check if the email is valid.
        /// </summary>
        /// <param name="emailaddress">Email Address</param>
        /// <returns>True if email is valid.</returns>
        private bool IsValidEmail(string emailaddress)
        {
            // MailAddress throws for null, empty or badly formed input, and each of these gives
            // false here.
            try
            {
                MailAddress mailAddress = new MailAddress(emailaddress);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// If no split rows exist, nothing is uploaded, and CheckForSplits still marks the item
        /// SplitCompleted.
        /// </summary>
        private void StartSplit(InboundPostItem inboundSplit)
        {
            // Get selected splits.
            var splits = ElnolixAutomapperWrapper.To<InboundPostSplitItemModel>(
                DbContext.InboundPostSplitItems.Where(ibs => ibs.InboundPostItemId == inboundSplit.Id)).ToList();

            if (splits.Any())
            {
                DoSplitAndUpload(inboundSplit.DocumentFileName, splits, inboundSplit);
            }
        }

        /// <summary>
        /// Download the original Inbound Item PDF and apply the Splits
        /// </summary>
        /// <param name="documentFilename"></param>
        /// <param name="splits"></param>
        /// <param name="inboundItem"></param>
        private void DoSplitAndUpload(string documentFilename, List<InboundPostSplitItemModel> splits, InboundPostItem inboundItem)
        {
            var documentUrl = s3StorageManager.GetFile(documentFilename, amazonBucketInbound);

            // Each call gets its own GUID subfolder, so concurrent splits do not share file names.
            // CreateDirectory also creates the parent scratch folder if it is missing.
            var tempFilePath = Path.Combine(TemporaryFolder, Guid.NewGuid().ToString());
            var tempFile = Path.Combine(tempFilePath, Guid.NewGuid().ToString() + ".pdf");

            if (!Directory.Exists(tempFilePath))
            {
                Directory.CreateDirectory(tempFilePath);
            }

            //download the file
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(documentUrl, tempFile);
            }

            // documentTypeIds collects the types seen so far, so documentTypeCount numbers splits
            // of the same type 1, 2, 3 and so on. Splits with no type share the key -1.
            var documentTypeIds = new List<int>();
            var documentTypeNames = DbContext.InboundSplitDocumentType;
            foreach (var split in splits)
            {
                var documentType = split.DocumentTypeId.HasValue ? split.DocumentTypeId.Value : -1;
                documentTypeIds.Add(documentType);
                var documentTypeCount = documentTypeIds.Where(s => s == documentType).Count();
                // A typed split takes its type name with spaces replaced by underscores. An
                // untyped split uses DocumentName, or "Unknown" if that is empty.
                var documentTypeName = split.DocumentTypeId.HasValue ? documentTypeNames.Where(dt => dt.Id == split.DocumentTypeId).FirstOrDefault().Name.Replace(" ", "_") : !string.IsNullOrEmpty(split.DocumentName) ? split.DocumentName : "Unknown";
                // Non-alphanumeric characters in Reference become underscores. For example, "AB/12
                // 3" becomes "AB_12_3", and the output might be "AB_12_3-Invoice-2.pdf".
                var documentReference = Regex.Replace(inboundItem.Reference, "[^a-zA-Z0-9]", "_");

                var destinationFilePath = Path.Combine(tempFilePath, string.Format("{0}-{1}-{2}.pdf", documentReference, documentTypeName, documentTypeCount));

                //NOTE: the start and end refer to the page number, not the array index
                //so 1 is the first page, not 0 and the first page in PdfSharp is actually 0
                pdfManipulator.ExtractPages(split.StartPage, split.EndPage, tempFile, destinationFilePath);
                // Each split is uploaded as soon as it is extracted. An upload error stops the
                // loop, and splits already uploaded remain in the target bucket.
                UploadToConfiguredS3(inboundItem, destinationFilePath);

                //delete local copy of the file
                try
                {
                    File.Delete(destinationFilePath);
                }
                catch (Exception exception)
                {
                    logger.LogError("Error deleting split file", exception);
                }
            }

            //delete local copy of the file
            try
            {
                File.Delete(tempFile);
            }
            catch (Exception exception)
            {
                logger.LogError("Error deleting original file", exception);
            }

            //destroy the temp directory
            try
            {
                // The non-recursive Directory.Delete works here only because each split file and
                // the source file were deleted first.
                Directory.Delete(tempFilePath);
            }
            catch (Exception exception)
            {
                logger.LogError("Error deleting temp path", exception);
            }
        }

        /// <summary>
        /// Upload the Split file to Amazon S3
        /// </summary>
        /// <param name="inboundItem"></param>
        /// <param name="destinationFilePath"></param>
        private void UploadToConfiguredS3(InboundPostItem inboundItem, string destinationFilePath)
        {
            string AWSAccessKey = string.Empty;
            string AWSSecretKey = string.Empty;
            string AWSRegion = string.Empty;
            string S3BucketAddress = string.Empty;

            // Loops over every rule on the item. Each rule's first action with an access key
            // overwrites the values, so the last rule wins.
            foreach (var rule in inboundItem.DocumentRules)
            {
                var ruleAction = rule.Actions.Where(ac => !string.IsNullOrEmpty(ac.AWSAccessKey)).FirstOrDefault();
                AWSAccessKey = ruleAction.AWSAccessKey;
                AWSSecretKey = ruleAction.AWSSecretKey;
                AWSRegion = ruleAction.AWSRegion;
                S3BucketAddress = ruleAction.S3BucketAddress;
            }

            // All four settings must be present, or the exception makes CheckForSplits mark the
            // item Failed.
            if (!string.IsNullOrEmpty(AWSAccessKey) && !string.IsNullOrEmpty(AWSSecretKey) && !string.IsNullOrEmpty(AWSRegion) && !string.IsNullOrEmpty(S3BucketAddress))
            {
                // The object key in the target bucket is the local file name built in
                // DoSplitAndUpload.
                var fileName = new FileInfo(destinationFilePath).Name;

                S3StorageManager amazonS3Export = new S3StorageManager(AWSAccessKey, AWSSecretKey, AWSRegion);
                amazonS3Export.Store(destinationFilePath, fileName, S3BucketAddress);
            }
            else
            {
                throw new Exception("Error: Missing AWS configuration for Split");
            }
        }

        /// <summary>
        /// Inbound Item - Notify Account Admin for Unidentified Documents
        /// </summary>
        private void NotifyAccountAdminForUnidentifiedItems(int inboundPostId)
        {
            // Looks for split rows with no document type. If every split has a type, the
            // administrator gets no email.
            var inboundSplitDocumentTypeError = DbContext.InboundPostSplitItems.Where(x => x.InboundPostItemId == inboundPostId && x.InboundSplitDocumentTypeId == null).ToList();
            if (!inboundSplitDocumentTypeError.Any())
            {
                return;
            }

            var inboundPostItem = DbContext.InboundPostItems.Find(inboundPostId);
            var administratorId = DbContext.Organizations.Find(inboundPostItem.OrganizationId).AdministratorUserProfile_Id;
            var administratorUser = DbContext.UserProfiles.Find(administratorId);

            // Numbers the unknown parts from 1 in the email. For example, "Item 1 - Start page: 3,
            // End page: 5."
            var pageRanges = string.Join(" <br />", inboundSplitDocumentTypeError.Select((x, ind) => $"Item {ind + 1} - Start page: {x.StartPage}, End page: {x.EndPage}."));

            MailMessage message = new MailMessage();
            message.From = new MailAddress(sender);
            message.To.Add(administratorUser.Email);
            message.Subject = "Unknown documents have been received";
            message.Body =
                    $@"<!DOCTYPE html><html><head><meta name='viewport' content='width=device-width' /></head><body><div class='' style='padding: 15px;line-height: 24px;text-align: left;margin: 0;'>
                                  <p>Hello {administratorUser.FirstName} {administratorUser.LastName}!<br /><br />
                                  The Receive item {inboundPostItem.UniqueNumberReference} has been split, but there are some Unknown documents within.<br />
                                  <br />
                                  Please review the details below. <br />
                                  {pageRanges}<br /><br />
                                  Best wishes, 
                                  <br />
                                  <br />
                                  Elnolix Support Team";
            message.IsBodyHtml = true;
            emailManager.Send(message);
        }

        /// <summary>
        /// Inbound Item - Notify Account Admin for Unidentified PostLink™.
        /// </summary>
        private void NotifyAccountAdminForUnidentifiedPack(int inboundPostId)
        {
            // The email goes to the administrator of the item's organisation and gives the item's
            // URN so the pack can be traced.
            var inboundPostItem = DbContext.InboundPostItems.Find(inboundPostId);
            var administratorId = DbContext.Organizations.Find(inboundPostItem.OrganizationId).AdministratorUserProfile_Id;
            var administratorUser = DbContext.UserProfiles.Find(administratorId);

            MailMessage message = new MailMessage();
            message.From = new MailAddress(sender);
            message.To.Add(administratorUser.Email);
            message.Subject = "Unidentified packs have been received";
            message.Body =
                    $@"<!DOCTYPE html><html><head><meta name='viewport' content='width=device-width' /></head><body><div class='' style='padding: 15px;line-height: 24px;text-align: left;margin: 0;'>
                                  <p>Hello {administratorUser.FirstName} {administratorUser.LastName}!<br /><br />
                                  The Receive item {inboundPostItem.UniqueNumberReference} cannot be linked to a Send item.<br />
                                  <br />
                                  Please check this pack to identify the customer it belongs to.
                                  <br /><br />
                                  Best wishes, 
                                  <br />
                                  <br />
                                  Elnolix Support Team";
            message.IsBodyHtml = true;
            emailManager.Send(message);
        }

        /// <summary>
        /// Reassigns an item either to an organisation by account number, which clears both links,
        /// or to a sent item by its URN. Prices are then recalculated. The status does not change,
        /// so a held item still has to go through Approve.
        /// </summary>
        public void AssignInboundItem(int inboundItemId, bool isSettingAccountNumber, string accountNumber, string postLinkUrn)
        {
            var inboundItem = DbContext.InboundPostItems.Find(inboundItemId);
            if (isSettingAccountNumber)
            {
                //set account number
                var organization = DbContext.Organizations.FirstOrDefault(x => x.AccountNumber == accountNumber);
                if (organization == null)
                {
                    throw new System.InvalidOperationException("Invalid account number.");
                }
                inboundItem.PostItemId = null;
                inboundItem.ArchivedPostItemId = null;
                inboundItem.OrganizationId = organization.Id;

                DbContext.SaveChanges();
            }
            else
            {
                //set PostLink
                var postItem = DbContext.PostItems.FirstOrDefault(x => x.UniqueNumberReference == postLinkUrn);
                if (postItem != null)
                {
                    inboundItem.PostItemId = postItem.Id;
                    inboundItem.ArchivedPostItemId = null;
                    inboundItem.OrganizationId = postItem.PostBatch.UserProfile.OrganizationId;

                    DbContext.SaveChanges();
                }

                //check for archive
                var archivedPostItem = DbContext.ArchivedPostItems.FirstOrDefault(x => x.UniqueNumberReference == postLinkUrn);
                if (archivedPostItem != null)
                {
                    inboundItem.PostItemId = null;
                    inboundItem.ArchivedPostItemId = archivedPostItem.Id;
                    inboundItem.OrganizationId = archivedPostItem.ArchivedPostBatch.UserProfile.OrganizationId;

                    DbContext.SaveChanges();
                }

                //if not in either scenario, error
                if (postItem == null && archivedPostItem == null)
                {
                    throw new System.InvalidOperationException("Invalid PostLink™.");
                }
            }

            //update prices
            var organisation = organisationManager.GetOrganisationById(inboundItem.OrganizationId);
            if (organisation != null)
            {
                inboundItem.Cost = organisation.Package.PackageSpec.InboundPricePerPage * inboundItem.NumberOfPages;
                if (inboundItem.IsDRE)
                {
                    inboundItem.Cost += organisation.Package.PackageSpec.DREReceivePrice;
                }
            }
            inboundItem.AmountWithVAT = CalculateTotalAmountWithVAT(inboundItem.Cost);
            DbContext.SaveChanges();
        }

        /// <summary>
        /// A page of the organisation's received items (split items once their split is done),
        /// newest first unless another order is asked for.
        /// </summary>
        public Paginator<InboundPostItemDetails> GetInboundItemsForOrganizationPaging(int organizationId, int page = 1, int numberOfItems = 10, string orderBy = null, bool IsAcsending = false, Dictionary<string, object> filters = null)
        {
            // Uses the same visibility rule as GetAllForOrganization. Sorting and filtering are
            // done by the Paginator over the projected rows.
            var items = DbContext.InboundPostItems.Where(x => x.OrganizationId == organizationId && x.StatusId > (int)InboundPostStatusTypes.AwaitingApproval && (!x.IsSplitItem || x.SplitStatusId >= (int)InboundSplitStatusTypes.SplitCompleted));
            return new Paginator<InboundPostItemDetails>(DbContext, page, numberOfItems, orderBy ?? "CreatedDate",
                IsAcsending ? OrderDirection.Ascending : OrderDirection.Descending, filters, null, ToDetails(DbContext, items));
        }

        /// <summary>
        /// The list view of inbound items, with the reader's name and the support share.
        /// </summary>
        internal static IQueryable<InboundPostItemDetails> ToDetails(ElnoLixContext db, IQueryable<InboundPostItem> items)
        {
            // now is captured once, so every row is compared against the same time.
            var now = DateTime.UtcNow;
            // A left join for the reader's name: the SQLite provider has no APPLY joins.
            return from x in items
                   join u in db.UserProfiles on x.ReadByUserProfileId equals (Guid?)u.Id into readers
                   from reader in readers.DefaultIfEmpty()
                   select new InboundPostItemDetails
                   {
                       Id = x.Id,
                       OrganizationId = x.OrganizationId,
                       UniqueNumberReference = x.UniqueNumberReference,
                       NumberOfPages = x.NumberOfPages,
                       ShortDescription = x.ShortDescription,
                       Notes = x.Notes,
                       DocumentFileName = x.DocumentFileName,
                       OriginalFileName = x.OriginalFileName,
                       IsRead = x.ReadByUserProfileId != null,
                       CreatedDate = x.CreatedDate,
                       ReadDateTime = x.ReadDateTime,
                       ReadByUserProfileId = x.ReadByUserProfileId,
                       Cost = x.Cost,
                       AmountWithVAT = x.AmountWithVAT,
                       Reference = x.Reference,
                       IsPaid = x.IsPaid,
                       ReadByUserFullName = reader != null ? reader.FirstName + " " + reader.LastName : null,
                       Sender = x.Sender,
                       IsSharedWithSupport = x.ShareDetails != null && x.ShareDetails.EndDate > now,
                       SharedWithSupportEndDate = x.ShareDetails != null ? x.ShareDetails.EndDate : null
                   };
        }
    }
}
