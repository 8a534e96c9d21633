/*
 * Runs S3StorageManager and PostManager's archiving against the S3 endpoint and the per-test
 * database, then checks both the buckets and the rows. The constructor creates the main and error
 * buckets named by the settings AmazonBucketName and AmazonBucketNameError, and the tests use
 * those two names. Database checks use AsNoTracking so they read what the managers committed
 * rather than the entities Db still tracks with their seeded values.
 */
using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ElnoLix.BL.Managers;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using Xunit;

namespace ElnoLix.BL.Tests.Billing
{
    public class StorageTests : BillingTest
    {
        /// <summary>
        /// Resolved bucket names rather than setting keys; Put and Keys accept either form.
        /// </summary>
        private readonly string main, error;

        public StorageTests()
        {
            main = Bucket("AmazonBucketName");
            error = Bucket("AmazonBucketNameError");
        }

        /// <summary>
        /// Writes `text` to a new temp file with a GUID name, so every upload starts from a
        /// distinct local path.
        /// </summary>
        private static string LocalFile(string text)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void FilesAreStoredLinkedMovedRenamedListedAndDeletedOnS3()
        {
            var s3 = new S3StorageManager();
            // UploadFile with two arguments names the object itself: a GUID plus .pdf, as the
            // pattern checks.
            var key = s3.UploadFile(LocalFile("%PDF-1 one"), main);
            Assert.Matches("^[0-9a-f-]{36}\\.pdf$", key);
            Assert.True(s3.FileExists(key, main));
            using (var web = new WebClient())
                Assert.Equal("%PDF-1 one", web.DownloadString(s3.GetFile(key, main)));
            Assert.Equal("%PDF-1 one", Encoding.ASCII.GetString(s3.DownloadFile(key, main)));

            // A move leaves the key in the error bucket only, so main lists nothing afterwards.
            Assert.True(s3.MoveFile(key, main, error));
            Assert.Equal(new[] { key }, Keys(error));
            Assert.Empty(Keys(main));

            // RenameFile returns nothing; the later listing shows the new key under done/.
            s3.RenameFile(key, "done/" + key, error);
            // This overload takes the key explicitly and returns a success flag instead of a key.
            Assert.True(s3.UploadFile(LocalFile("%PDF-1 two"), error, "done/two.pdf"));
            // Listing under the done/ prefix returns keys with the prefix removed: the renamed
            // GUID key and two.pdf.
            Assert.Equal(new[] { key, "two.pdf" }.OrderBy(k => k), s3.GetFilesInBucket(error, "done/").OrderBy(k => k));

            var local = LocalFile("%PDF-1 three");
            // UploadErrorFile puts the file in the error bucket, and the local copy is gone
            // afterwards.
            var errorKey = s3.UploadErrorFile(local);
            Assert.False(File.Exists(local));
            Assert.Contains(errorKey, s3.GetFilesInBucket(error));

            s3.DeleteFile(errorKey, error);
            Assert.False(s3.FileExists(errorKey, error));
        }

        [Fact]
        public void RetentionDeletesFinishedItemsPdfsPastTheirPackagesDaysFromTheirOwnBucket()
        {
            // Retention comes from each sender's package: 30 days for one account, 365 for the
            // other.
            var shortRetention = AddSender("A2601001", archiveDays: 30);
            var longRetention = AddSender("A2601002", archiveDays: 365);
            // Forty days ago, which is past 30 days but within 365.
            var old = DateTime.UtcNow.AddDays(-40);
            // Puts the PDF into the given bucket and points the item at it through PDFId.
            PostItem Item(UserProfile sender, string urn, PostStatusTypes status, DateTime created, string bucket)
            {
                Put(bucket, urn + ".pdf", Encoding.ASCII.GetBytes("%PDF"));
                return AddItem(sender, urn, status, i => { i.PDFId = urn + ".pdf"; i.CreatedDate = created; });
            }
            // POSTED and FAILED are 40 days old and finished, so they should lose their PDFs from
            // their own buckets. RECENT is only 10 days old, INTRAY is still in the tray and KEPT
            // has 365 days, so those three stay.
            Item(shortRetention, "POSTED", PostStatusTypes.Posted, old, main);
            Item(shortRetention, "FAILED", PostStatusTypes.Error, old, error);
            Item(shortRetention, "RECENT", PostStatusTypes.Posted, DateTime.UtcNow.AddDays(-10), main);
            Item(shortRetention, "INTRAY", PostStatusTypes.PostTray, old, main);
            Item(longRetention, "KEPT", PostStatusTypes.Posted, old, main);
            // Archived items are covered too: ARCH's PDF should go and its PDFId become --.
            Put(main, "ARCH.pdf", Encoding.ASCII.GetBytes("%PDF"));
            Save(new ArchivedPostItem
            {
                UniqueNumberReference = "ARCH", StatusId = (int)PostStatusTypes.Posted, CreatedDate = old, PDFId = "ARCH.pdf",
                ArchivedPostBatch = new ArchivedPostBatch { BatchIdFromClient = Guid.NewGuid(), PostedByUserProfileId = shortRetention.Id, SubmittedDate = old }
            });

            new S3StorageManager().ArchiveOldFiles(main, error);

            Assert.Equal(new[] { "INTRAY.pdf", "KEPT.pdf", "RECENT.pdf" }, Keys(main).OrderBy(k => k));
            Assert.Empty(Keys(error));
            // A deleted PDF leaves -- in PDFId; only POSTED and FAILED should carry it.
            Assert.Equal(new[] { "FAILED", "POSTED" }, Db.PostItems.AsNoTracking().Where(p => p.PDFId == "--").Select(p => p.UniqueNumberReference).OrderBy(u => u));
            Assert.Equal("--", Db.ArchivedPostItems.AsNoTracking().Single().PDFId);
        }

        [Fact]
        public void ErrorPdfsAreDeletedOnlyWhenCreatedBeforeTheCutOffDay()
        {
            var sender = AddSender();
            // Midnight of the day 30 days back.
            var cutOff = DateTime.UtcNow.AddDays(-30).Date;
            // OLD is one minute before that midnight and SAMEDAY one minute after it; POSTED is
            // older still but not in error.
            foreach (var (urn, status, created) in new[] { ("OLD", PostStatusTypes.Error, cutOff.AddMinutes(-1)), ("SAMEDAY", PostStatusTypes.Error, cutOff.AddMinutes(1)),
                         ("POSTED", PostStatusTypes.Posted, cutOff.AddDays(-5)) })
            {
                Put(error, urn, new byte[] { 1 });
                AddItem(sender, urn, status, i => { i.PDFId = urn; i.CreatedDate = created; });
            }

            // The second argument is the number of days, matching the 30 used for cutOff.
            new S3StorageManager().DeleteOldErrorFiles(error, 30);

            // SAMEDAY stays although it was created on the cut-off day, so only items created
            // before that day's midnight go; POSTED stays because it is not in error.
            Assert.Equal(new[] { "POSTED", "SAMEDAY" }, Keys(error).OrderBy(k => k));
            Assert.Equal("OLD", Db.PostItems.AsNoTracking().Single(p => p.PDFId == "--").UniqueNumberReference);
        }

        [Fact]
        public void ArchivingMovesAnOldItemsHistoryAlongAndLeavesBatchesOfMatchAndMergeData()
        {
            var sender = AddSender();
            var old = DateTime.UtcNow.AddDays(-100);
            // Both batches were submitted 100 days ago, so both items are old enough to archive.
            var moved = AddItem(sender, "MOVED", set: i => i.PostBatch.SubmittedDate = old);
            var merged = AddItem(sender, "MERGED", set: i => i.PostBatch.SubmittedDate = old);
            // A DataItem in MERGED's batch is expected to keep that batch from being archived.
            Save(new DataItem { URN = "D1", PostBatchId = merged.PostBatchId, PostedByUserProfileId = sender.Id, CreatedDate = old });
            // The status history, extracted data and production history of MOVED should follow it
            // into the archive.
            Save(new PostStatusHistory { PostItemId = moved.Id, StatusId = (int)PostStatusTypes.Posted, CreatedDate = old });
            Save(new PostItemExtractedData { PostItemId = moved.Id, FieldName = "Case", Value = "C1", CreatedDate = old });
            Save(new PostItemProductionStatusHistory { PostItemId = moved.Id, ToStatusId = (int)ProductionStatusTypes.HandedOver, CreatedDate = old });

            // The index rebuilds that close the run are SQL Server's own and fail on SQLite, after the move.
            Assert.Contains("INDEX", Record.Exception(() => new PostManager().ArchivePostItems()).Message);

            Assert.Equal(new[] { "MERGED" }, Db.PostItems.AsNoTracking().Select(p => p.UniqueNumberReference));
            // The archived row keeps the live item's Id, so the moved child rows can point at the
            // same number.
            Assert.Equal(moved.Id, Db.ArchivedPostItems.AsNoTracking().Single(p => p.UniqueNumberReference == "MOVED").Id);
            Assert.Equal(moved.Id, Db.PostStatusHistory.AsNoTracking().Single().ArchivedPostItemId);
            // Extracted data loses its PostItemId link and gains ArchivedPostItemId instead.
            Assert.Null(Db.PostItemExtractedData.AsNoTracking().Single().PostItemId);
            Assert.Equal(moved.Id, Db.PostItemExtractedData.AsNoTracking().Single().ArchivedPostItemId);
            Assert.Equal(moved.Id, Db.PostItemProductionStatusHistories.AsNoTracking().Single().ArchivedPostItemId);
        }
    }
}
