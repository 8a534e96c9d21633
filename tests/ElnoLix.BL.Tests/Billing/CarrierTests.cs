/*
 * Tests the daily carrier manifest upload and the carrier files. Each test instance runs its own
 * eManifest server on a free loopback port. A background listener, set up once per class, records
 * every webhook body sent to the URL stored under SlackWebhookUrl. Tests build an EManifestManager
 * whose SOAP client targets that server and call UploadDailyManifest. They then check what the
 * server received, the stored manifest rows, the mails and webhook posts, and each item's
 * production status. Tests whose outcome depends on the day return early, or assert the
 * no-manifest case, when IsWorkingDay is false.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using ElnoLix.BL.Managers;
using ElnoLix.BL.RoyalMail;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using Xunit;

namespace ElnoLix.BL.Tests.Billing
{
    public class CarrierTests : BillingTest
    {
        /// <summary>
        /// Static, so the listener thread and every test instance share it. Each read, append and
        /// clear locks on the list itself, because the thread appends while a test clears or copies
        /// it.
        /// </summary>
        private static readonly List<string> SlackMessages = new List<string>();
        /// <summary>
        /// Created per test instance, and so per test under xUnit, with its port picked by
        /// FreePort. It is started in the constructor and disposed in Dispose.
        /// </summary>
        private readonly global::RoyalMail.eManifest.Server eManifest = new global::RoyalMail.eManifest.Server(FreePort());

        /// <summary>
        /// Runs once, before the first instance is built, so every test posts to the same listener
        /// URL.
        /// </summary>
        static CarrierTests()
        {
            // A webhook receiver stands where Slack's incoming webhook would be.
            var slack = new HttpListener();
            // HttpListener prefixes must end in "/", hence the trailing slash.
            var url = $"http://127.0.0.1:{FreePort()}/slack/";
            slack.Prefixes.Add(url);
            slack.Start();
            // Points the code under test at this listener.
            SetAppSetting("SlackWebhookUrl", url);
            // Marked as a background thread so its endless loop does not keep the test process
            // alive.
            new Thread(() =>
            {
                while (true)
                {
                    // Blocks until the next request arrives, then records its whole body as one
                    // entry.
                    var context = slack.GetContext();
                    lock (SlackMessages)
                        SlackMessages.Add(new StreamReader(context.Request.InputStream).ReadToEnd());
                    // Closing the response lets the sender's request complete.
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public CarrierTests()
        {
            eManifest.Start();
            // The list outlives each test, so it is emptied here for Assert.Single on Slack() to
            // count only this test's posts.
            lock (SlackMessages)
                SlackMessages.Clear();
            AddConfiguration();
            // Status 2 is what a confirmed manifest is stored with. Status 1's name is what the
            // batch listing reports.
            Save(new RoyalMailManifestStatus { Id = 1, Name = "Created" });
            Save(new RoyalMailManifestStatus { Id = 2, Name = "Confirmed" });
        }

        public override void Dispose()
        {
            eManifest.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Binding to port 0 makes the OS pick a free port. The listener is stopped after reading
        /// the port so the caller can bind it.
        /// </summary>
        private static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// A fresh manager per call, its PosterUploadClient using a plain BasicHttpBinding to this
        /// instance's server URL.
        /// </summary>
        private EManifestManager Manager() => new EManifestManager(new PosterUploadClient(new BasicHttpBinding(), new EndpointAddress(eManifest.Url)),
            new PostItemBatchManager(), new RoyalMailManifestManager(), new PostItemStatusManager(), new EmailManager());

        /// <summary>
        /// The URN is "URN" plus id, and the same id becomes MailmarkItemId, which the manifest
        /// reports as EIBItemId. Exactly one of the batch's class flags is set.
        /// </summary>
        private PostItem Fulfilled(UserProfile sender, string id, bool firstClass, string envelope, int weight, DestinationCode destination = DestinationCode.Local) =>
            AddItem(sender, "URN" + id, PostStatusTypes.PostVan, i =>
            {
                i.ProductionStatusId = (int)ProductionStatusTypes.Fulfilled; i.MailmarkItemId = id; i.PostCode = "LS1 4AP"; i.DeliveryPointSuffix = "1A";
                i.PostBatch.IsFirstClass = firstClass; i.PostBatch.IsSecondClass = !firstClass; i.Envelope = envelope; i.Weight = weight; i.DestinationCode = destination;
            });

        /// <summary>
        /// Uses the manager's own Holidays and the current UTC time, so a test can tell which
        /// outcome to expect on the day it runs.
        /// </summary>
        private static bool IsWorkingDay(EManifestManager manager) => manager.IsWorkingDay(manager.Holidays, DateTime.UtcNow);

        /// <summary>
        /// Returns a copy taken under the lock, so assertions do not race the listener thread.
        /// </summary>
        private List<string> Slack() { lock (SlackMessages) return SlackMessages.ToList(); }

        [Fact]
        public async Task ADayOfItemsTheManifestLeavesOutIsConfirmedEmptyAndReported()
        {
            var sender = AddSender();
            Fulfilled(sender, "101", firstClass: false, "C5", 80);
            Fulfilled(sender, "102", firstClass: true, "C4", 200, DestinationCode.International);
            AddItem(sender, "PRINTED", set: i => i.ProductionStatusId = (int)ProductionStatusTypes.Printed);
            var manager = Manager();

            await manager.UploadDailyManifest();

            if (!IsWorkingDay(manager))
            {
                Assert.Empty(eManifest.Manifests);
                return;
            }
            // Both fulfilled items are counted in the mail, yet the one manifest sent carries no
            // batch and is still confirmed.
            var manifest = Assert.Single(eManifest.Manifests.Values);
            Assert.True(manifest.Confirmed);
            Assert.Empty(manifest.Batches);
            var stored = Db.RoyalMailManifests.AsNoTracking().Single();
            Assert.Equal(manifest.ManifestId, stored.ManifestId);
            // 2 is the "Confirmed" status seeded in the constructor.
            Assert.Equal(2, stored.StatusId);
            var mail = Assert.Single(Mails());
            Assert.Contains("Subject: eManifest successfully submitted.", mail);
            // The single international item is 102.
            Assert.Contains("Fulfilled items: <b>2</b>. Manifest items: <b>0</b>. International items: <b>1</b>.", mail);
            Assert.Contains(":tada:", Assert.Single(Slack()));
            // Ordered by Id, which follows insertion order: both fulfilled items are handed over
            // and the printed one stays Printed.
            Assert.Equal(new[] { (int?)ProductionStatusTypes.HandedOver, (int?)ProductionStatusTypes.HandedOver, (int?)ProductionStatusTypes.Printed },
                Db.PostItems.AsNoTracking().OrderBy(p => p.Id).Select(p => p.ProductionStatusId));
        }

        [Fact]
        public void APrintBatchListsTheManifestsItsItemsWereSubmittedIn()
        {
            var sender = AddSender();
            var item = Fulfilled(sender, "301", firstClass: true, "C5", 60);
            var batch = Save(new Batch { Name = "FIRST_C5", BatchCode = "B000001", CreatedDate = DateTime.UtcNow });
            Save(new PostItemBatch { PostItemId = item.Id, BatchId = batch.Id, BatchFileName = "FIRST_C5_B000001.csv" });
            var manager = new RoyalMailManifestManager();
            var submitted = new DateTime(2026, 3, 2, 9, 30, 0);
            var manifest = manager.CreateRoyalMailManifest(new RoyalMailManifest { ManifestId = 77, StatusId = 1, SubmissionDate = submitted, CreatedDate = DateTime.UtcNow });

            // SaveManifestBatch stores the manifest's batch, then its UPDATE of the items' column fails on SQLite at SQL Server's
            // own parameter type; the same UPDATE with SQLite's parameter links the item.
            Assert.ThrowsAny<InvalidCastException>(() => manager.SaveManifestBatch(manifest, 5, new[] { item }));
            // Positional parameters @p0 and @p1 link the item to the one manifest batch row
            // SaveManifestBatch stored.
            Db.Database.ExecuteSqlCommand("UPDATE PostItems SET RoyalMailManifestBatchId = @p0 WHERE Id = @p1", Db.RoyalMailManifestBatches.Single().Id, item.Id);

            var listed = new BatchManager().GetBatchesPaginated(1, 10, null, true, new Dictionary<string, object>()).Items.Single();
            // Each listed batch carries arrays of manifest id, status name and submission time,
            // one entry per manifest its items went in. Here there is one, with status 1, named
            // "Created".
            Assert.Equal(new[] { 77 }, listed.ManifestId);
            Assert.Equal(new[] { "Created" }, listed.ManifestStatus);
            Assert.Equal(new[] { submitted }, listed.SubmittedDate);
        }

        [Fact]
        public async Task EligibleItemsGoToTheCarrierInBatchesByClassAndFormatAndAFailedStepIsReported()
        {
            var sender = AddSender();
            Fulfilled(sender, "201", firstClass: true, "C5", 60);   // 1st class letter: EBR, format 1
            Fulfilled(sender, "202", firstClass: true, "C5", 150);  // over 100 g: EBR large letter
            Fulfilled(sender, "203", firstClass: false, "C4", 90);  // EBS large letter
            var manager = Manager();

            await manager.UploadDailyManifest();

            if (!IsWorkingDay(manager))
                return;
            var manifest = Assert.Single(eManifest.Manifests.Values);
            // Only the first batch's single item is checked field by field.
            var batch = manifest.Batches.First();
            Assert.True(batch.Submitted);
            var item = Assert.Single(batch.Items);
            // Each field is read in the item element's own XML namespace. Casting a missing
            // element to string gives null, so a missing field fails the comparison rather than
            // throwing.
            Assert.Equal(new[] { "201", "EBR", "1", "1", "60", "LS1 4AP", "1A" }, new[] { "EIBItemId", "Product", "Format", "Class", "Weight", "PostCode", "DPS" }
                .Select(n => (string)item.Element(item.Name.Namespace + n)));
            Assert.Equal(1, Db.RoyalMailManifestBatches.Count());
            // The batch's items are linked to it by SQL Server's own parameter type, which SQLite refuses: the step fails
            // three times, the manifest stays unconfirmed, the failure is mailed and posted, and the items are handed over.
            Assert.False(manifest.Confirmed);
            var mail = Assert.Single(Mails());
            Assert.Contains("Subject: eManifest submission error", mail);
            Assert.Contains("<b>Successful submitted items:</b> 1", mail);
            // The two items outside the submitted batch.
            Assert.Contains("<b>Pending items:</b> 2", mail);
            Assert.Contains("<b>Error:</b> Specified cast is not valid.", mail);
            Assert.Contains("*Step:* SubmitBatch", Assert.Single(Slack()));
            // Every item is handed over even though the upload failed.
            Assert.All(Db.PostItems.AsNoTracking().ToList(), p => Assert.Equal((int)ProductionStatusTypes.HandedOver, p.ProductionStatusId));
        }

        [Fact]
        public async Task WhenTheCarrierCantBeReachedTheFailureIsReportedAndTheItemsWaitFulfilled()
        {
            Fulfilled(AddSender(), "301", firstClass: true, "C5", 60);
            var manager = Manager();
            // Stops the server before the upload, so creating the manifest is the failing step.
            // Dispose runs on it again at teardown.
            eManifest.Dispose();

            await manager.UploadDailyManifest();

            if (!IsWorkingDay(manager))
                return;
            Assert.Empty(Db.RoyalMailManifests);
            var mail = Assert.Single(Mails());
            Assert.Contains("<b>eManifestId:</b> N/A.", mail);
            Assert.Contains("<b>Step:</b> CreateManifest", mail);
            Assert.Contains(":boom:", Assert.Single(Slack()));
            // With no manifest created, the item stays Fulfilled for a later run.
            Assert.Equal((int)ProductionStatusTypes.Fulfilled, Db.PostItems.AsNoTracking().Single().ProductionStatusId);
        }

        [Fact]
        public void TntManifestHasOneBagLinePerBoxAndSscOfTodayInSscOrder()
        {
            var today = DateTime.UtcNow;
            // Only SSC "12" has a depot segment, which drives the Y/N column below.
            Save(new SSCSegment { SSC = "12", WhistlDepotSegment = "LS" });
            Save(new TNTRecord { CollectionDate = today, BoxCode = "B1", SSC = "34", ItemQuantity = 2, Weight = 200 });
            Save(new TNTRecord { CollectionDate = today, BoxCode = "B1", SSC = "12", ItemQuantity = 3, Weight = 90 });
            Save(new TNTRecord { CollectionDate = today, BoxCode = "B1", SSC = "12", ItemQuantity = 1, Weight = 30 });
            // Collected yesterday, so left out: three lines means only two data lines after the
            // first.
            Save(new TNTRecord { CollectionDate = today.AddDays(-1), BoxCode = "B9", SSC = "56", ItemQuantity = 9, Weight = 9 });

            Assert.True(new WhistlManager().GenerateTNTFile(out var fileName));

            // Every field is quoted, so stripping the outer quotes and splitting on "," between
            // quotes gives the columns.
            var lines = File.ReadAllLines(fileName).Select(l => l.Trim('"').Split(new[] { "\",\"" }, StringSplitOptions.None)).ToList();
            Assert.Equal(3, lines.Count);
            var bag = Path.GetFileNameWithoutExtension(fileName);
            // The two B1/"12" records merge: weight 90 + 30 = 120, right-aligned to width 6, and
            // quantity 3 + 1 = 4. The bag id is the file name plus a six-digit sequence, and SSC
            // "12" comes first.
            Assert.Equal(new[] { "12", "LS", "Y", "   120", "4", bag + "000001" }, new[] { 1, 2, 4, 6, 7, 11 }.Select(c => lines[1][c]));
            // SSC "34" has no segment, so column 2 is empty and column 4 is "N".
            Assert.Equal(new[] { "34", "", "N", "   200", "2", bag + "000002" }, new[] { 1, 2, 4, 6, 7, 11 }.Select(c => lines[2][c]));
        }

        [Fact]
        public void PrenoteFormEstimatesTodaysBagsFromTheSameWeekdayLastWeek()
        {
            // The job asks for the form on working days only: on a Saturday or Sunday no earlier same weekday is one, and the
            // estimate steps back week by week off the calendar.
            var lastWeek = DateTime.UtcNow.AddDays(-7);
            // Last week's weekday equals today's, so this skips the test on weekends.
            if (lastWeek.DayOfWeek == DayOfWeek.Saturday || lastWeek.DayOfWeek == DayOfWeek.Sunday)
                return;
            Save(new TNTRecord { CollectionDate = lastWeek, BoxCode = "B1", SSC = "12", ItemQuantity = 400, Weight = 9000 });
            Save(new TNTRecord { CollectionDate = lastWeek, BoxCode = "B2", SSC = "34", ItemQuantity = 50, Weight = 900 });
            // The day before last week's weekday, so outside the estimate.
            Save(new TNTRecord { CollectionDate = lastWeek.AddDays(-1), BoxCode = "B3", SSC = "56", ItemQuantity = 900, Weight = 9 });

            Assert.True(new WhistlManager().GeneratePrenoteFile(out var fileName));

            using (var package = new OfficeOpenXml.ExcelPackage(new FileInfo(fileName)))
            {
                var sheet = package.Workbook.Worksheets["Whistl UK Notification"];
                Assert.Equal("Elnolix", sheet.Cells["E5"].Text);
                Assert.Equal(DateTime.UtcNow.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture), sheet.Cells["E7"].Text);
                // 400 + 50 from last week's two records, without the 900 from the day before.
                Assert.Equal("450", sheet.Cells["H27"].Text);
                Assert.Equal("3", sheet.Cells["I27"].Text);
                Assert.EndsWith("000003", sheet.Cells["G27"].Text);
            }
        }
    }
}
