/*
 * Runs each scheduled job once through the base test's Execute, on rows, S3 objects and folders
 * seeded by the test, then checks what the job changed. Shared helpers build a one-page PDF,
 * organisations with a package, and S3 text reads. Tests of the carrier and FTP jobs branch on
 * WorkingDay because those jobs read the real clock, and AtLocalHour shifts the process time zone
 * for jobs that read local time. Before the invoice job runs, the nested WebApplication signs in
 * to Xero inside a separate application domain.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ElnoLix.BL.Scheduler.Jobs;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;
using Xunit;

namespace ElnoLix.BL.Tests
{
    /// <summary>Each scheduled job through its own Execute, on data put in the database, S3 and folders.</summary>
    public class JobTests : BlTest
    {
        /// <summary>
        /// Built once when the type loads and shared as the content of every PDF a test uploads.
        /// </summary>
        private static readonly byte[] Pdf = OnePagePdf();

        /// <summary>
        /// A PdfSharp document with one blank page, saved to memory; ToArray returns the written
        /// bytes.
        /// </summary>
        private static byte[] OnePagePdf()
        {
            var document = new PdfSharp.Pdf.PdfDocument();
            document.AddPage();
            var stream = new System.IO.MemoryStream();
            document.Save(stream);
            return stream.ToArray();
        }

        /// <summary>
        /// The package's archive length defaults to 30 days. `set` runs after the package is
        /// attached, so callers can change its spec, such as the inbound price per page or the
        /// cut-off type.
        /// </summary>
        private Organization AddOrganisationWithPackage(int archiveLengthDays = 30, Action<Organization> set = null) => AddOrganisation(set: o =>
        {
            o.Package = new Package
            {
                Name = "Standard", PackageTypeId = (int)PackageTypes.Standard, CreatedDate = DateTime.UtcNow,
                PackageSpec = new PackageSpec { ArchiveLengthDays = archiveLengthDays }, Permission = new Permission { CreatedDate = DateTime.UtcNow }
            };
            set?.Invoke(o);
        });

        /// <summary>AddConfiguration keeps its holidays off today; the jobs read the clock, so no data makes a weekend a working day.</summary>
        private static bool WorkingDay(DateTime day) => day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday;

        /// <summary>
        /// `bucket` is passed to Setting, so callers give the setting's name, and the object is
        /// read from the bucket that setting names.
        /// </summary>
        private static string Text(string bucket, string key)
        {
            using (var s3 = S3)
            using (var response = s3.GetObjectAsync(Setting(bucket), key).GetAwaiter().GetResult())
                return new System.IO.StreamReader(response.ResponseStream).ReadToEnd();
        }

        /// <summary>
        /// AsNoTracking reads the value from the database rather than from an entity Db already
        /// tracks, so changes written by the job are seen.
        /// </summary>
        private string PdfIdOf(PostItem item) => Db.PostItems.AsNoTracking().Single(i => i.Id == item.Id).PDFId;

        [Fact]
        public async Task ArchiveJobRemovesThePdfOfFinishedItemsPastTheirPackagesArchiveLength()
        {
            Bucket("AmazonBucketName");
            var user = AddUser(AddOrganisationWithPackage(30));
            // Created 31 days ago, one day past the package's 30-day archive length; `recent` is
            // created now.
            var old = AddPostItem(user, set: i => { i.PDFId = "old.pdf"; i.CreatedDate = DateTime.UtcNow.AddDays(-31); });
            var recent = AddPostItem(user, set: i => i.PDFId = "recent.pdf");
            Put("AmazonBucketName", "old.pdf", Pdf);
            Put("AmazonBucketName", "recent.pdf", Pdf);

            await Execute(new ArchiveJob());

            // Only the old item's PDF is removed from the bucket, and its PDFId is replaced by
            // "--".
            Assert.Equal(new[] { "recent.pdf" }, Keys("AmazonBucketName"));
            Assert.Equal("--", PdfIdOf(old));
            Assert.Equal("recent.pdf", PdfIdOf(recent));
        }

        [Fact]
        public async Task ArchivePostItemsJobMovesOldBatchesAndTheirItemsToTheArchiveTables()
        {
            var user = AddUser(AddOrganisation());
            // The batch was submitted 91 days ago. Both the batch and its item move to the archive
            // tables with their Ids unchanged, and the recent item stays.
            var old = AddPostItem(user, set: i => { i.PostBatch.SubmittedDate = DateTime.UtcNow.AddDays(-91); i.Reference = "old"; });
            var recent = AddPostItem(user);

            await Execute(new ArchivePostItemsJob());

            Assert.Equal(new[] { recent.Id }, Db.PostItems.AsNoTracking().Select(i => i.Id).ToArray());
            var archived = Db.ArchivedPostItems.AsNoTracking().Single();
            Assert.Equal(new { old.Id, old.PostBatchId, Reference = "old" }, new { archived.Id, archived.PostBatchId, archived.Reference });
            Assert.Equal(old.PostBatchId, Db.ArchivedPostBatches.AsNoTracking().Single().Id);
        }

        [Fact]
        public async Task DeleteErrorFilesJobDeletesTheFilesOfOldErrorItems()
        {
            Bucket("AmazonBucketNameError");
            var user = AddUser(AddOrganisation());
            // An error item created 32 days ago, whose file is deleted. The error item created now
            // keeps its file and PDFId.
            var old = AddPostItem(user, PostStatusTypes.Error, i => { i.PDFId = "old.pdf"; i.CreatedDate = DateTime.UtcNow.AddDays(-32); });
            var recent = AddPostItem(user, PostStatusTypes.Error, i => i.PDFId = "recent.pdf");
            Put("AmazonBucketNameError", "old.pdf", Pdf);
            Put("AmazonBucketNameError", "recent.pdf", Pdf);

            await Execute(new DeleteErrorFilesJob());

            Assert.Equal(new[] { "recent.pdf" }, Keys("AmazonBucketNameError"));
            Assert.Equal("--", PdfIdOf(old));
            Assert.Equal("recent.pdf", PdfIdOf(recent));
        }

        [Fact]
        public async Task DeletePostItemFieldsJobClearsTheRecipientOfItemsPastTheRetentionDays()
        {
            var user = AddUser(AddOrganisation());
            // Created 91 days ago, so its recipient is cleared; the item created now keeps its
            // recipient.
            var old = AddPostItem(user, set: i => { i.Recipient = "Ann Lee, 1 High St"; i.CreatedDate = DateTime.UtcNow.AddDays(-91); });
            var recent = AddPostItem(user, set: i => i.Recipient = "Bob Roe, 2 Low St");

            await Execute(new DeletePostItemFieldsJob());

            var recipients = Db.PostItems.AsNoTracking().ToDictionary(i => i.Id, i => i.Recipient);
            Assert.Null(recipients[old.Id]);
            Assert.Equal("Bob Roe, 2 Low St", recipients[recent.Id]);
        }
    
        [Fact]
        public async Task CheckInboundPostMovesAScanToTheInboundBucketAsAnInboundItemOfItsAccount()
        {
            Bucket("AmazonBucketInboundScanned");
            Bucket("AmazonBucketInbound");
            AddConfiguration();
            // A price of 0.5 per inbound page: the one-page scan must cost 1 × 0.5 = 0.5.
            var organisation = AddOrganisationWithPackage(set: o => o.Package.PackageSpec.InboundPricePerPage = 0.5m);
            // The file name begins with the account number, and the assertion shows the item is
            // given that account's organisation.
            Put("AmazonBucketInboundScanned", "AC1_scan.pdf", Pdf);

            await Execute(new CheckInboundPost());

            // The scan leaves the scanned bucket and reappears in the inbound bucket under the
            // item's new DocumentFileName, while its old name is kept as OriginalFileName.
            Assert.Empty(Keys("AmazonBucketInboundScanned"));
            var inbound = Db.InboundPostItems.AsNoTracking().Single();
            Assert.Equal(new[] { inbound.DocumentFileName }, Keys("AmazonBucketInbound"));
            Assert.Equal(new { OrganizationId = (int?)organisation.Id, OriginalFileName = "AC1_scan.pdf", NumberOfPages = 1, Cost = 0.5m },
                new { inbound.OrganizationId, inbound.OriginalFileName, inbound.NumberOfPages, inbound.Cost });
        }

        [Fact]
        public async Task EndTrialPackageJobMovesExpiredTrialsToTheStandardPackageAndMailsSupport()
        {
            // This trial ended a day ago, while the trial added below for AC2 ends in two days, so
            // only this account moves to the standard package.
            var organisation = AddOrganisationWithPackage(set: o => { o.Trial = true; o.EndTrial = DateTime.UtcNow.AddDays(-1); });
            AddUser(organisation, set: u => u.Permission = new Permission { CreatedDate = DateTime.UtcNow });
            AddOrganisation("AC2", o => { o.Trial = true; o.EndTrial = DateTime.UtcNow.AddDays(2); });

            await Execute(new EndTrialPackageJob());

            Assert.Equal(new[] { "AC2" }, Db.Organizations.AsNoTracking().Where(o => o.Trial).Select(o => o.AccountNumber).ToArray());
            var mail = Assert.Single(Mails());
            Assert.Contains("Subject: End trial period", mail);
            Assert.Contains("AC1", mail);
        }

        [Fact]
        public async Task TrailPackageEmailJobMailsTheUsersOfTrialsEndingInOneThreeOrSevenDays()
        {
            // A notification template for trials ending in three days. Its [account-name] field is
            // replaced by the organisation's name, shown as "Org AC1" in the assertion.
            Save(new EmailNotification { NotificationType = CustomNotificationEmailType.TrialEnding3Days, Content = "The trial of [account-name] ends soon." });
            Save(new EmailNotificationType { Type = CustomNotificationEmailType.TrialEnding3Days, EmailNotificationFields = new[] { new EmailNotificationField { Code = "[account-name]" } } });
            var organisation = AddOrganisation(set: o => { o.Trial = true; o.EndTrial = DateTime.UtcNow.AddDays(3); });
            AddUser(organisation, "ann@acme.test", u => u.UserStatusId = (int)UserStatusTypes.Active);
            // This trial ends in four days, which is none of the mailed intervals, so exactly one
            // mail goes out, to the user of the three-day trial.
            AddUser(AddOrganisation("AC2", o => { o.Trial = true; o.EndTrial = DateTime.UtcNow.AddDays(4); }), "bob@other.test", u => u.UserStatusId = (int)UserStatusTypes.Active);

            await Execute(new TrailPackageEmailJob());

            var mail = Assert.Single(Mails());
            Assert.Contains("To: ann@acme.test", mail);
            Assert.Contains("The trial of Org AC1 ends soon.", mail);
        }
    
        /// <summary>
        /// The web application's Xero sign-in, in an application domain of its own (its static fields are its own), left loaded:
        /// Mono crashes when NLog's handlers run at its unload.
        /// </summary>
        public class WebApplication : MarshalByRefObject
        {
            /// <summary>
            /// Gives the new domain the test domain's DataDirectory value, then blocks until
            /// GetXeroToken completes the sign-in there.
            /// </summary>
            public void SignInToXero(string dataDirectory)
            {
                AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);
                new Managers.Xero.XeroManager().GetXeroToken("code", "accounting", null).Wait();
            }
        }

        [Fact]
        public async Task GenerateInvoicesJobInvoicesTheConfigurationsItemsAtXeroAndMailsTheReportAndItsPassword()
        {
            // The domain reuses the current setup information. Because WebApplication derives from
            // MarshalByRefObject, CreateInstanceAndUnwrap returns a proxy, and SignInToXero runs
            // inside the new domain.
            var web = AppDomain.CreateDomain("web", null, AppDomain.CurrentDomain.SetupInformation);
            ((WebApplication)web.CreateInstanceAndUnwrap(typeof(WebApplication).Assembly.FullName, typeof(WebApplication).FullName))
                .SignInToXero((string)AppDomain.CurrentDomain.GetData("DataDirectory"));
            // The tax type and branding theme are found through the configuration's TaxType and
            // BrandingTheme names, so those names must match these rows.
            Save(new TaxType { Name = "20% (VAT on Income)", IsActive = true, XeroTaxType = "OUTPUT2" });
            Save(new BrandingTheme { Name = "Standard", IsActive = true, XeroID = Guid.NewGuid().ToString() });
            var organisation = AddOrganisation();
            var user = AddUser(organisation);
            // A weekly configuration due today whose single rule selects items by the tag
            // constraint "INV".
            var configuration = Save(new InvoiceConfiguration
            {
                OrganizationId = organisation.Id, Frequency = Frequencies.OneWeek, PaymentTerms = PaymentTerms.Monthly, AccountCode = "200",
                TaxType = "20% (VAT on Income)", BrandingTheme = "Standard", Email = "billing@acme.test", NextInvoiceDate = DateTime.UtcNow.Date,
                Rules = new[] { new InvoiceRule { RuleTypeId = InvoiceRuleTypes.Tag, Constraint = "INV", CreatedDate = DateTime.UtcNow } }, CreatedDate = DateTime.UtcNow
            });
            var invoiced = AddPostItem(user, PostStatusTypes.Processing, i => { i.Tag = "INV-1"; i.Cost = 0.85m; i.PageCount = 1; });
            // Tagged "OTHER", so the rule does not match it and it keeps a null invoice reference.
            var other = AddPostItem(user, PostStatusTypes.Processing, i => i.Tag = "OTHER");

            await Execute(new GenerateInvoicesJob());

            var references = Db.PostItems.AsNoTracking().ToDictionary(i => i.Id, i => i.InvoiceRef);
            Assert.StartsWith("PW-INV-AUTO", references[invoiced.Id]);
            Assert.Null(references[other.Id]);
            // The next invoice date moves from today by 7 × (int)OneWeek days.
            Assert.Equal(DateTime.UtcNow.Date.AddDays(7 * (int)Frequencies.OneWeek), Db.InvoiceConfigurations.AsNoTracking().Single().NextInvoiceDate);
            var mails = Mails();
            // The report mail comes first and the password mail second; both subjects carry the
            // invoice reference.
            Assert.Equal(2, mails.Count);
            Assert.Contains("Subject: " + references[invoiced.Id] + " - Invoice Report", mails[0]);
            Assert.Contains("Subject: " + references[invoiced.Id] + " - Report Password (CONFIDENTIAL)", mails[1]);
        }

        [Fact]
        public async Task GeneratePostItemReportJobUploadsTheDaysBatchedItemsToTheReportBucket()
        {
            Bucket("AmazonBucketNameReport");
            var user = AddUser(AddOrganisation());
            // Batched at 21:00 UTC the previous day. The other item was batched two days back, and
            // only this one appears in the report.
            var item = AddPostItem(user, PostStatusTypes.PostRoom, i => { i.BatchStatusId = (int)PostItemBatchStatusTypes.Batched; i.BatchedDate = DateTime.UtcNow.Date.AddHours(-3); });
            AddPostItem(user, PostStatusTypes.PostRoom, i => { i.BatchStatusId = (int)PostItemBatchStatusTypes.Batched; i.BatchedDate = DateTime.UtcNow.Date.AddDays(-2); });
            foreach (var id in Db.PostItems.Select(i => i.Id).ToList())
                Save(new PostStatusHistory { PostItemId = id, StatusId = (int)PostStatusTypes.QAComplete, CreatedDate = DateTime.UtcNow });

            await Execute(new GeneratePostItemReportJob());

            var key = Assert.Single(Keys("AmazonBucketNameReport"));
            Assert.EndsWith("_DailyPostItemReport.txt", key);
            // Trim drops the trailing newline so the split yields only the header and data rows;
            // here that is one header plus this item.
            var lines = Text("AmazonBucketNameReport", key).Trim().Split('\n');
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("\"" + item.UniqueNumberReference + "\",", lines[1]);
        }

        [Fact]
        public async Task GenerateTNTJobWritesTodaysRecordsToTheManifestAndMailsItOnWorkingDays()
        {
            AddConfiguration();
            // Two of today's records share SSC "123" with quantities 3 and 2, and yesterday's
            // record must be left out.
            Save(new TNTRecord { CollectionDate = DateTime.UtcNow, BoxCode = "B1", SSC = "123", ItemQuantity = 3, Weight = 0.3m });
            Save(new TNTRecord { CollectionDate = DateTime.UtcNow, BoxCode = "B1", SSC = "123", ItemQuantity = 2, Weight = 0.2m });
            Save(new TNTRecord { CollectionDate = DateTime.UtcNow.AddDays(-1), BoxCode = "B2", SSC = "456", ItemQuantity = 9, Weight = 0.9m });

            await Execute(new GenerateTNTJob());

            // On a weekend the job mails nothing, so only the empty mailbox is checked.
            if (!WorkingDay(DateTime.UtcNow))
            {
                Assert.Empty(Mails());
                return;
            }
            var mail = Assert.Single(Mails());
            Assert.Contains("To: tnt@carrier.test", mail);
            // The folder keeps the manifests of other days' runs: today's is the one mailed.
            var manifest = System.IO.Directory.GetFiles(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Whistl", DateTime.UtcNow.ToString("yyyy")), "*.tnt")
                .Single(f => mail.Contains(System.IO.Path.GetFileName(f)));
            var lines = System.IO.File.ReadAllLines(manifest);
            Assert.Equal(2, lines.Length);
            Assert.Contains("\"123\"", lines[1]);
            // The manifest line sums today's quantities for the SSC: 3 + 2 = 5.
            Assert.Contains("\"5\"", lines[1]);
        }

        [Fact]
        public async Task GenerateWhistlXLSXJobFillsThePrenoteFormFromTheTemplateAndMailsItOnWorkingDays()
        {
            AddConfiguration();

            await Execute(new GenerateWhistlXLSXJob());

            if (!WorkingDay(DateTime.UtcNow))
            {
                Assert.Empty(Mails());
                return;
            }
            var mail = Assert.Single(Mails());
            Assert.Contains("To: tnt@carrier.test", mail);
            // The form is named after today's date and written to the same base-directory folder
            // the manifest job uses.
            var form = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Whistl", $"{DateTime.UtcNow:yyyy_MM_dd}_24hr Notification Form.xlsx");
            using (var package = new OfficeOpenXml.ExcelPackage(new System.IO.FileInfo(form)))
            {
                var sheet = package.Workbook.Worksheets["Whistl UK Notification"];
                Assert.Equal("Elnolix", sheet.Cells["E5"].Text);
                // InvariantCulture keeps the expected date text independent of the test machine's
                // culture.
                Assert.Equal(DateTime.UtcNow.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture), sheet.Cells["E7"].Text);
                Assert.Equal("LOC" + DateTime.UtcNow.ToString("yyMMdd"), sheet.Cells["O27"].Text);
            }
        }

        [Fact]
        public async Task TransferToFTPJobUploadsTheFastTrackedItemsOnTheFastTrackTriggerAndTheRestOnTheOther()
        {
            Bucket("AmazonBucketNameReport");
            AddConfiguration();
            var user = AddUser(AddOrganisation());
            // Fast-tracked, so only this item is picked up when the job data map has
            // "onlyFastTrack" set to "true"; `slow` waits for the other trigger.
            var fast = AddPostItem(user, PostStatusTypes.PostRoom, i => { i.PDFId = "fast.pdf"; i.IsFastTracked = true; i.BatchStatusId = (int)PostItemBatchStatusTypes.NotStarted; });
            var slow = AddPostItem(user, PostStatusTypes.PostRoom, i => { i.PDFId = "slow.pdf"; i.BatchStatusId = (int)PostItemBatchStatusTypes.NotStarted; });

            await Execute(new TransferToFTPJob(), new System.Collections.Generic.Dictionary<string, object> { { "onlyFastTrack", "true" } });

            var batched = Db.PostItems.AsNoTracking().Where(i => i.BatchStatusId == (int)PostItemBatchStatusTypes.Batched).Select(i => i.Id).ToList();
            if (!WorkingDay(DateTime.UtcNow))
            {
                Assert.Empty(batched);
                return;
            }
            Assert.Equal(new[] { fast.Id }, batched);
            // A single transfer file is in the FTP folder; its name carries "_FAST", and it holds
            // a "reference,pdf" line for the fast item.
            var transferFile = Assert.Single(System.IO.Directory.GetFiles(FtpFolder));
            Assert.Contains("_FAST", transferFile);
            Assert.Contains(fast.UniqueNumberReference + ",fast.pdf", System.IO.File.ReadAllText(transferFile));
            // The run also stores a daily automatic report whose name is the only key in the
            // report bucket.
            var report = Db.Reports.AsNoTracking().Single();
            Assert.Equal(new[] { report.Name }, Keys("AmazonBucketNameReport"));
            Assert.Equal(ReportTypes.PostItemDailyAuto, report.Type);

            // Runs the job again as the non-fast trigger does. It writes a second file for the
            // remaining item and leaves both items batched.
            await Execute(new TransferToFTPJob(), new System.Collections.Generic.Dictionary<string, object> { { "onlyFastTrack", "false" } });

            var slowFile = Assert.Single(System.IO.Directory.GetFiles(FtpFolder).Where(f => f != transferFile));
            Assert.Contains(slow.UniqueNumberReference + ",slow.pdf", System.IO.File.ReadAllText(slowFile));
            Assert.Equal(2, Db.PostItems.AsNoTracking().Count(i => i.BatchStatusId == (int)PostItemBatchStatusTypes.Batched));
        }

        [Fact]
        public async Task TransferToFTPJobLeavesTheItemsPendingAndMailsWhenTheFtpServerCannotBeReached()
        {
            AddConfiguration();
            var user = AddUser(AddOrganisation());
            AddPostItem(user, PostStatusTypes.PostRoom, i => { i.PDFId = "slow.pdf"; i.BatchStatusId = (int)PostItemBatchStatusTypes.NotStarted; });
            var port = Setting("ftpPort");
            // Points the job at a free port where nothing listens, so the connection fails.
            // `finally` restores the old port for the tests that follow.
            SetAppSetting("ftpPort", FreePort().ToString());
            try
            {
                await Execute(new TransferToFTPJob(), new System.Collections.Generic.Dictionary<string, object> { { "onlyFastTrack", "false" } });
            }
            finally
            {
                SetAppSetting("ftpPort", port);
            }

            // Checked before the working-day branch, because the item stays NotStarted both when
            // the job skips the day and when the transfer fails.
            Assert.Equal(PostItemBatchStatusTypes.NotStarted, (PostItemBatchStatusTypes)Db.PostItems.AsNoTracking().Single().BatchStatusId);
            if (!WorkingDay(DateTime.UtcNow))
            {
                Assert.Empty(Mails());
                return;
            }
            // On a working day a batch row is still created, but it never reaches
            // TransferFinished, and a single unavailability mail goes to the customRecipient
            // setting.
            Assert.NotEqual((int)BatchStatusTypes.TransferFinished, Db.Batches.AsNoTracking().Single().StatusId);
            var mail = Assert.Single(Mails());
            Assert.Contains("To: " + Setting("customRecipient"), mail);
            Assert.Contains("Subject: FTP server is unavailable", mail);
        }

        [Fact]
        public async Task OnAHolidayTheCarrierJobsMailAndBatchNothing()
        {
            // Today is configured as a holiday, so on any weekday the three carrier jobs send no
            // mail, batch nothing and store no report.
            AddConfiguration(c => c.Holiday1 = DateTime.UtcNow.Date);
            Save(new TNTRecord { CollectionDate = DateTime.UtcNow, BoxCode = "B1", SSC = "123", ItemQuantity = 3, Weight = 0.3m });
            var fast = AddPostItem(AddUser(AddOrganisation()), PostStatusTypes.PostRoom, i => { i.PDFId = "fast.pdf"; i.IsFastTracked = true; i.BatchStatusId = (int)PostItemBatchStatusTypes.NotStarted; });

            await Execute(new GenerateTNTJob());
            await Execute(new GenerateWhistlXLSXJob());
            await Execute(new TransferToFTPJob(), new System.Collections.Generic.Dictionary<string, object> { { "onlyFastTrack", "true" } });

            Assert.Empty(Mails());
            Assert.Equal((int)PostItemBatchStatusTypes.NotStarted, Db.PostItems.AsNoTracking().Single(i => i.Id == fast.Id).BatchStatusId);
            Assert.Empty(Db.Reports);
        }

        [Fact]
        public async Task UpdateOrganizationSpentJobStoresTheSpendOfTheLastTwoMonthsAndItsChange()
        {
            var organisation = AddOrganisation();
            // The first of the current month. Expenses of 200 two months back and 150 last month
            // are counted, while the 999 in this month is ignored.
            var thisMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1);
            Save(new BalanceHistory { OrganizationId = organisation.Id, TransactionTypeId = (int)TransactionTypes.PostExpense, TransactionAmount = 200m, TransactionDate = thisMonth.AddMonths(-2).AddDays(3) });
            Save(new BalanceHistory { OrganizationId = organisation.Id, TransactionTypeId = (int)TransactionTypes.PostExpense, TransactionAmount = 150m, TransactionDate = thisMonth.AddMonths(-1).AddDays(3) });
            Save(new BalanceHistory { OrganizationId = organisation.Id, TransactionTypeId = (int)TransactionTypes.PostExpense, TransactionAmount = 999m, TransactionDate = thisMonth.AddHours(1) });

            await Execute(new UpdateOrganizationSpentJob());

            var spent = Db.Organizations.AsNoTracking().Single();
            // The change is (150 − 200) / 200 = −25 %.
            Assert.Equal(new { LastTwoMonthSpent = 200m, LastMonthSpent = 150m, ChangePercentage = (int?)-25 },
                new { spent.LastTwoMonthSpent, spent.LastMonthSpent, spent.ChangePercentage });
        }

        [Fact]
        public async Task UpdatePostTrayAndPostRoomStatusMovesTrayItemsTheBalanceCoversToThePostRoomAfterADeclinedAutomaticTopUp()
        {
            // Items wait in the tray at least 30 minutes, so the item created just now stays there
            // whatever the balance.
            AddConfiguration(c => { c.DefaultPostTrayWaitingMin = 30; c.PostTrayMaxDaysHeld = 20; });
            var organisation = AddOrganisation(set: o =>
            {
                o.StripeCustomerId = "cus_1"; o.PaymentMethodId = "pm_1"; o.IsAutoTopUpEnabled = true; o.AutoTopUpLowerLimit = 20m; o.AutoTopUpUpperLimit = 100m;
            });
            var user = AddUser(organisation);
            // A balance of 5 from one top-up, below the automatic top-up's lower limit of 20, so
            // the job attempts a top-up.
            Save(new BalanceHistory { OrganizationId = organisation.Id, TransactionTypeId = (int)TransactionTypes.TopUp, TransactionAmount = 5m, TransactionDate = DateTime.UtcNow.AddDays(-1) });
            var first = AddPostItem(user, PostStatusTypes.PostTray, i => { i.AmountWithVAT = 3m; i.CreatedDate = DateTime.UtcNow.AddHours(-2); });
            var second = AddPostItem(user, PostStatusTypes.PostTray, i => { i.AmountWithVAT = 3m; i.CreatedDate = DateTime.UtcNow.AddHours(-1); });
            var waiting = AddPostItem(user, PostStatusTypes.PostTray, i => i.AmountWithVAT = 1m);

            // The job's Stripe calls go to this local billing server, whose reply the assertions
            // show as an authentication-required failure. The server is disposed once the job
            // returns.
            using (var billing = new StripeBilling.BillingServer())
            {
                SetAppSetting("StripeApiBase", billing.Url);
                await Execute(new UpdatePostTrayAndPostRoomStatus());
            }

            var stored = Db.Organizations.AsNoTracking().Single();
            Assert.Equal((true, (int?)AutoTopUpFailureTypes.AuthenticationRequired), (stored.AutoTopUpFailed, stored.AutoTopUpFailureType));
            Assert.Contains("Auto top up failed", Db.Notifications.Select(n => n.Title));
            var items = Db.PostItems.AsNoTracking().ToDictionary(i => i.Id);
            // The oldest item costs 3 and fits the balance of 5, leaving 2. The next item costs 3,
            // does not fit, and stays in the tray marked with insufficient funds.
            Assert.Equal((int)PostStatusTypes.PostRoom, items[first.Id].StatusId);
            Assert.Equal((int)PostStatusTypes.PostTray, items[second.Id].StatusId);
            Assert.Equal(ReasonTypes.InsufficientFunds.ToDescription(), items[second.Id].Error);
            Assert.Equal((int)PostStatusTypes.PostTray, items[waiting.Id].StatusId);
        }

        [Fact]
        public async Task UpdatePostVanAndPostManStatusMovesVanItemsPastTheirCutOffToThePostMan()
        {
            AddConfiguration();
            var organisation = AddOrganisationWithPackage(set: o => o.Package.PackageSpec.CutOffTimeType = (int)CutOffTimeTypes.Early);
            // A batched van item created ten days ago on a package with the early cut-off type.
            var item = AddPostItem(AddUser(organisation), PostStatusTypes.PostVan, i => { i.BatchStatusId = (int)PostItemBatchStatusTypes.Batched; i.CreatedDate = DateTime.UtcNow.AddDays(-10); });

            // Vans leave from 09:00 local time; the post man delivers on working days from 18:00: at noon the item is with him.
            await AtLocalHour(12, () => Execute(new UpdatePostVanAndPostManStatus()));

            Assert.Equal((int)PostStatusTypes.PostMan, Db.PostItems.AsNoTracking().Single().StatusId);
        }

        /// <summary>
        /// Runs `action` with the process's time zone chosen so that local time is `hour` o'clock (Etc/GMT zones, UTC-9 to
        /// UTC+14): the status jobs read the local clock themselves.
        /// </summary>
        private static Task AtLocalHour(int hour, Func<Task> action)
        {
            // Finds the UTC offset that makes local time equal `hour`, folded into the −9..+14
            // range. For example, `hour` 12 at 20:00 UTC gives (12 − 20 + 24) % 24 = 16, which
            // becomes −8 and names Etc/GMT+8: Etc zone signs are inverted, so that zone is UTC−8.
            var offset = (hour - DateTime.UtcNow.Hour + 24) % 24;
            if (offset > 14)
                offset -= 24;
            return InTimeZone("Etc/GMT" + (offset > 0 ? "-" : "+") + Math.Abs(offset), () =>
            {
                // Allows `hour + 1` in case the UTC hour turns over between computing the offset
                // and reading the clock.
                Assert.InRange(DateTime.Now.Hour, hour, hour + 1);
                return action();
            });
        }
    }
}
