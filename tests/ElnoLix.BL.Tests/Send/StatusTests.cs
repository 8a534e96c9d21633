/*
 * Checks how post items move between statuses and who may see or change them. It covers status
 * changes that queue webhook requests, production status history, and listings filtered by role,
 * status and archive length. It also covers recall, reject, approve and return, and the creation
 * of print batches. Items are added through the base helpers. Id gives the Base64 form of an item
 * id that the manager APIs take, and Status re-reads an item's stored status.
 */
using System;
using System.Linq;
using ElnoLix.BL.Managers;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;
using Xunit;

namespace ElnoLix.BL.Tests.Send
{
    /// <summary>Statuses, webhooks, browsing, recall/reject/approve/return and print batches (PostItemStatusManager, WebhooksManager, PostManager, BatchManager, EquipmentManager).</summary>
    public class StatusTests : SendTest
    {
        private static string Id(PostItem item) => StringHelper.Base64Encode(item.Id.ToString());

        /// <summary>
        /// AsNoTracking bypasses any entity the test context already holds, which would still show
        /// the status the item was added with.
        /// </summary>
        private PostStatusTypes Status(PostItem item) => (PostStatusTypes)Db.PostItems.AsNoTracking().Single(i => i.Id == item.Id).StatusId;

        [Fact]
        public void StatusChangesQueueWebhooksForSubscribersAndProductionChangesKeepTheirHistory()
        {
            var user = Poster();
            var other = Poster(accountNumber: "AC2", email: "bob@other.test");
            // Only the first organisation subscribes to post-item webhooks.
            Save(new WebhookSubscription { OrganizationId = user.OrganizationId, StatusId = (int)WebhookSubscriptionStatusTypes.OK, WebhookTypeId = (int)WebhookTypes.PostItem });
            var item = AddPostItem(user, PostStatusTypes.PostTray);
            var unsubscribed = AddPostItem(other, PostStatusTypes.PostTray);
            var manager = new PostItemStatusManager();

            // Each item's status is set on the manager's own context with its organisation id; the
            // test then saves that context itself.
            manager.SetPostItemStatus(manager.DbContext.PostItems.Find(item.Id), PostStatusTypes.PostRoom, user.OrganizationId);
            manager.SetPostItemStatus(manager.DbContext.PostItems.Find(unsubscribed.Id), PostStatusTypes.PostRoom, other.OrganizationId);
            manager.DbContext.SaveChanges();
            // Sets the production status on every item in the context and records the user who
            // made the change.
            manager.SetPostItemProductionStatus(manager.DbContext.PostItems.ToList(), ProductionStatusTypes.Printed, user.Id);

            // Single: only the subscribing organisation's item gets a webhook request, and it is
            // queued as pending.
            var request = Db.WebhookPostItemRequests.Single();
            Assert.Equal((item.Id, (int)WebhookRequestTypes.Pending), (request.PostItemId, request.StatusId));
            // Moving to PostRoom stamps the drop-off time.
            Assert.NotNull(Db.PostItems.AsNoTracking().Single(i => i.Id == item.Id).PostRoomDropOff);
            Assert.All(Db.PostItems.AsNoTracking().ToList(), i => Assert.Equal((int)ProductionStatusTypes.Printed, i.ProductionStatusId));
            // There is one production history row per item, both credited to the same user.
            Assert.Equal(2, Db.PostItemProductionStatusHistories.Count(h => h.ToStatusId == (int)ProductionStatusTypes.Printed && h.UpdatedByUserProfileId == user.Id));
        }

        [Fact]
        public void ItemsAreListedByRoleStatusAndTheArchiveLength()
        {
            var user = Poster(s => s.ArchiveLengthDays = 30);
            var colleague = AddUser(Db.Organizations.Single(), "bob@acme.test");
            // The administrator belongs to the same organisation.
            var admin = AddUser(Db.Organizations.Single(), "boss@acme.test", u => u.AspRoleId = (int)UserRoles.Administrator);
            var stranger = Poster(accountNumber: "AC2", email: "eve@other.test");
            var own = AddPostItem(user, PostStatusTypes.PostTray);
            // This item is older than the 30-day archive length.
            var old = AddPostItem(user, PostStatusTypes.PostTray, i => i.CreatedDate = DateTime.UtcNow.AddDays(-40));
            var posted = AddPostItem(user, PostStatusTypes.Posted);
            var colleagues = AddPostItem(colleague, PostStatusTypes.PostTray);
            AddPostItem(stranger, PostStatusTypes.PostTray);
            var manager = new PostManager();

            // The poster sees only their own tray items within the archive length: not the old
            // one, not the colleague's, and not another organisation's.
            Assert.Equal(new[] { own.Id }, manager.GetPostItemsByUserAndStatus(manager.DbContext.UserProfiles.Find(user.Id), PostStatusTypes.PostTray).Select(i => i.Id));
            // The administrator sees every tray item of the organisation within the archive
            // length, but none from another organisation.
            Assert.Equal(new[] { own.Id, colleagues.Id }, manager.GetPostItemsByUserAndStatus(manager.DbContext.UserProfiles.Find(admin.Id), PostStatusTypes.PostTray).Select(i => i.Id).OrderBy(i => i));
            // The all-statuses listing keeps the 40-day-old item, so here the archive length
            // limits only the status listing.
            Assert.Equal(new[] { own.Id, old.Id, posted.Id }, manager.GetAllPostItemsByUser(manager.DbContext.UserProfiles.Find(user.Id)).Select(i => i.Id).OrderBy(i => i));
            Assert.Equal(posted.Id, manager.GetPostItemByURN(posted.UniqueNumberReference, user).Id);
        }

        [Fact]
        public void TrayItemsAreRecalledRejectedApprovedAndPostedOnesReturned()
        {
            Bucket("AmazonBucketName");
            Bucket("AmazonBucketNameError");
            var user = Poster();
            var recalled = AddPostItem(user, PostStatusTypes.PostTray, i => { i.PDFId = "r.pdf"; i.Cost = 1; });
            var posted = AddPostItem(user, PostStatusTypes.Posted, i => i.PDFId = "p.pdf");
            var rejected = AddPostItem(user, PostStatusTypes.AwaitingPreviewApproval, i => i.PDFId = "x.pdf");
            var approved = AddPostItem(user, PostStatusTypes.AwaitingPreviewApproval);
            // Only these three PDFs exist in the main bucket.
            foreach (var key in new[] { "r.pdf", "p.pdf", "x.pdf" }) Put("AmazonBucketName", key, new byte[] { 1 });
            var manager = new PostManager();

            // Recall accepts the tray item and reports the posted one as failed.
            var recall = manager.RecallItemsApi(new[] { Id(recalled), Id(posted) }, manager.DbContext.UserProfiles.Find(user.Id));
            Assert.Equal("", manager.RejectItems(Id(rejected), user.Id));
            // Rejection returns the URNs it could not act on: nothing for the item awaiting
            // approval, and the posted item's URN for that item.
            Assert.Equal(posted.UniqueNumberReference, manager.RejectItems(Id(posted), user.Id));
            manager.ApproveItems(new[] { Id(approved) });
            // An unknown URN is not reported back.
            Assert.Empty(manager.ReturnItems(new[] { posted.UniqueNumberReference, "unknown" }, "Gone away"));

            Assert.Equal(new[] { Id(recalled) }, recall.SuccessfullyRecalledItems);
            Assert.Equal(new[] { Id(posted) }, recall.RecallFailedItems);
            var item = Db.PostItems.AsNoTracking().Single(i => i.Id == recalled.Id);
            // A recalled item goes to Error with reason Recall, its cost is cleared and the
            // recalling user is recorded.
            Assert.Equal((PostStatusTypes.Error, "Recall", 0m, user.Id), ((PostStatusTypes)item.StatusId, item.Error, item.Cost, item.RecalledByUserProfileId.Value));
            // The recalled PDF now lives only in the error bucket. The rejected item's PDF left
            // the main bucket without reaching the error bucket, so only the posted item's PDF
            // remains there.
            Assert.Equal(new[] { "r.pdf" }, Keys("AmazonBucketNameError"));
            Assert.Equal(new[] { "p.pdf" }, Keys("AmazonBucketName"));
            item = Db.PostItems.AsNoTracking().Single(i => i.Id == rejected.Id);
            // Rejection replaces the PDF id with "--".
            Assert.Equal((PostStatusTypes.Error, "Rejected by user", "--"), ((PostStatusTypes)item.StatusId, item.Error, item.PDFId));
            // Approval moves an item awaiting preview approval into the tray.
            Assert.Equal(PostStatusTypes.PostTray, Status(approved));
            item = Db.PostItems.AsNoTracking().Single(i => i.Id == posted.Id);
            // Returning a posted item records the given reason and a return date.
            Assert.Equal((PostStatusTypes.UndeliverableAsAddressed, "Gone away"), ((PostStatusTypes)item.StatusId, item.Error));
            Assert.NotNull(item.ReturnDate);
        }

        [Fact]
        public void AColleaguesTrayItemIsNotRecalledAndIsReportedAsFailed()
        {
            var user = Poster();
            var item = AddPostItem(AddUser(Db.Organizations.Single(), "bob@acme.test"), PostStatusTypes.PostTray, i => i.PDFId = "b.pdf");
            var manager = new PostManager();

            // The poster asks to recall a tray item owned by a colleague in the same organisation.
            var recall = manager.RecallItemsApi(new[] { Id(item) }, manager.DbContext.UserProfiles.Find(user.Id));

            Assert.Empty(recall.SuccessfullyRecalledItems);
            Assert.Equal(new[] { Id(item) }, recall.RecallFailedItems);
            // The colleague's item stays in the tray.
            Assert.Equal(PostStatusTypes.PostTray, Status(item));
        }

        [Fact]
        public void ManualBatchingWaitsTenMinutesAfterAnAutomaticBatch()
        {
            var user = Poster();
            var later = DateTime.Now.AddHours(6).TimeOfDay;
            Config(c => { c.LateCutOffTime = later; c.FastTrackingCutOffTime = later; });
            // One PostRoom item with a PDF, envelope and page count, not yet batched.
            AddPostItem(user, PostStatusTypes.PostRoom, i => { i.PDFId = "a.pdf"; i.BatchStatusId = (int)PostItemBatchStatusTypes.NotStarted; i.Envelope = "C4"; i.PageCount = 2; });
            Assert.True(new BatchManager().IsManualBatchingAllowed());

            // An automatic batch records no creating user.
            new TransferManager().AutomaticBatch(false);

            Assert.Null(Db.Batches.AsNoTracking().Single().CreatedByUserProfileId);
            // Right after an automatic batch, manual batching is refused.
            Assert.False(new BatchManager().IsManualBatchingAllowed());
        }

        [Fact]
        public void AManualBatchTakesItsQuantityOfThePendingItemsOfItsName()
        {
            Config();
            var user = Poster();
            Action<PostItem> pending = i => { i.PDFId = Guid.NewGuid() + ".pdf"; i.BatchStatusId = (int)PostItemBatchStatusTypes.NotStarted; i.Envelope = "C4"; i.PageCount = 12; };
            // The items are created a minute apart, which fixes their order.
            var items = Enumerable.Range(0, 3).Select(n => AddPostItem(user, PostStatusTypes.PostRoom, i => { pending(i); i.CreatedDate = DateTime.UtcNow.AddMinutes(n); })).ToList();
            var manager = new BatchManager();
            // All three items share one pending batch name.
            var name = manager.GetPendingUnsortedPostBatches().Single().BatchName;
            Assert.Equal(3, manager.GetPendingUnsortedPostBatches().Single().ItemsCount);

            // Asks for a quantity of 2 under that name.
            manager.CreateManualBatch(name, false, false, 2, user.Id);
            manager.ProcessPendingBatches();

            var batch = Db.Batches.AsNoTracking().Single();
            Assert.Equal((int)BatchStatusTypes.TransferFinished, batch.StatusId);
            // The two earliest-created items are the ones taken.
            Assert.Equal(new[] { items[0].Id, items[1].Id }, Db.PostItems.AsNoTracking().Where(i => i.CurrentBatchId == batch.Id).Select(i => i.Id).OrderBy(i => i));
            // The transfer writes one CSV to the FTP folder, named from the batch name and the
            // batch code.
            Assert.Equal(new[] { $"{name}_{batch.BatchCode}.csv" }, System.IO.Directory.GetFiles(FtpFolder).Select(System.IO.Path.GetFileName));
            var equipment = Save(new Equipment());
            // GetEquipmentById returns a task, read here through Result. The history keeps the
            // equipment, the issue text and the reprint flag.
            var history = manager.CreateBatchHistory(manager.DbContext.Batches.Find(batch.Id), manager.DbContext.UserProfiles.Find(user.Id), BatchStatusTypes.TransferFinished, BatchStatusTypes.PreflightStarted, new EquipmentManager().GetEquipmentById(equipment.Id).Result, "jam", true);
            Assert.Equal((equipment.Id, "jam", true), (history.EquipmentId.Value, history.BatchIssue, history.NeedReprinting));
        }
    }
}
