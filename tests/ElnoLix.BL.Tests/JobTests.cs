using System;
using System.Linq;
using System.Threading.Tasks;
using ElnoLix.BL.Scheduler.Jobs;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using Xunit;

namespace ElnoLix.BL.Tests
{
    /// <summary>Each scheduled job through its own Execute, on data put in the database, S3 and folders.</summary>
    public class JobTests : BlTest
    {
        private static readonly byte[] Pdf = OnePagePdf();

        private static byte[] OnePagePdf()
        {
            var document = new PdfSharp.Pdf.PdfDocument();
            document.AddPage();
            var stream = new System.IO.MemoryStream();
            document.Save(stream);
            return stream.ToArray();
        }

        private Organization AddOrganisationWithPackage(int archiveLengthDays = 30, Action<Organization> set = null) => AddOrganisation(set: o =>
        {
            o.Package = new Package
            {
                Name = "Standard", PackageTypeId = (int)PackageTypes.Standard, CreatedDate = DateTime.UtcNow,
                PackageSpec = new PackageSpec { ArchiveLengthDays = archiveLengthDays }, Permission = new Permission { CreatedDate = DateTime.UtcNow }
            };
            set?.Invoke(o);
        });

        private string PdfIdOf(PostItem item) => Db.PostItems.AsNoTracking().Single(i => i.Id == item.Id).PDFId;

        [Fact]
        public async Task ArchiveJobRemovesThePdfOfFinishedItemsPastTheirPackagesArchiveLength()
        {
            Bucket("AmazonBucketName");
            var user = AddUser(AddOrganisationWithPackage(30));
            var old = AddPostItem(user, set: i => { i.PDFId = "old.pdf"; i.CreatedDate = DateTime.UtcNow.AddDays(-31); });
            var recent = AddPostItem(user, set: i => i.PDFId = "recent.pdf");
            Put("AmazonBucketName", "old.pdf", Pdf);
            Put("AmazonBucketName", "recent.pdf", Pdf);

            await Execute(new ArchiveJob());

            Assert.Equal(new[] { "recent.pdf" }, Keys("AmazonBucketName"));
            Assert.Equal("--", PdfIdOf(old));
            Assert.Equal("recent.pdf", PdfIdOf(recent));
        }

        [Fact]
        public async Task ArchivePostItemsJobMovesOldBatchesAndTheirItemsToTheArchiveTables()
        {
            var user = AddUser(AddOrganisation());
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
            var organisation = AddOrganisationWithPackage(set: o => o.Package.PackageSpec.InboundPricePerPage = 0.5m);
            Put("AmazonBucketInboundScanned", "AC1_scan.pdf", Pdf);

            await Execute(new CheckInboundPost());

            Assert.Empty(Keys("AmazonBucketInboundScanned"));
            var inbound = Db.InboundPostItems.AsNoTracking().Single();
            Assert.Equal(new[] { inbound.DocumentFileName }, Keys("AmazonBucketInbound"));
            Assert.Equal(new { OrganizationId = (int?)organisation.Id, OriginalFileName = "AC1_scan.pdf", NumberOfPages = 1, Cost = 0.5m },
                new { inbound.OrganizationId, inbound.OriginalFileName, inbound.NumberOfPages, inbound.Cost });
        }

        [Fact]
        public async Task EndTrialPackageJobMovesExpiredTrialsToTheStandardPackageAndMailsSupport()
        {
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
            Save(new EmailNotification { NotificationType = CustomNotificationEmailType.ThreeDaysLeft, Content = "The trial of [account-name] ends soon." });
            Save(new EmailNotificationType { Type = CustomNotificationEmailType.ThreeDaysLeft, EmailNotificationFields = new[] { new EmailNotificationField { Code = "[account-name]" } } });
            var organisation = AddOrganisation(set: o => { o.Trial = true; o.EndTrial = DateTime.UtcNow.AddDays(3); });
            AddUser(organisation, "ann@acme.test", u => u.UserStatusId = (int)UserStatus.Active);
            AddUser(AddOrganisation("AC2", o => { o.Trial = true; o.EndTrial = DateTime.UtcNow.AddDays(4); }), "bob@other.test", u => u.UserStatusId = (int)UserStatus.Active);

            await Execute(new TrailPackageEmailJob());

            var mail = Assert.Single(Mails());
            Assert.Contains("To: ann@acme.test", mail);
            Assert.Contains("The trial of Org AC1 ends soon.", mail);
        }
    }
}
