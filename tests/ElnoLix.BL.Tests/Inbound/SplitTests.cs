/*
 * Drives the inbound split flow end to end against the test database and S3 buckets. A four-page
 * scan flagged for splitting is stored in the inbound bucket. Its pages are divided into named or
 * typed parts through InboundPostItemsSplitManager. InboundPostItemManager then marks the split
 * received, and CheckForSplits writes one PDF per part into the customer bucket. The second test
 * covers received splits that cannot be delivered: one ends as failed and one stays received.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon.S3.Model;
using ElnoLix.BL.Managers;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.PDF;
using ElnoLix.Utilities.Enums;
using Xunit;

namespace ElnoLix.BL.Tests.Inbound
{
    /// <summary>Received items split into documents (InboundPostItemsSplitManager) and the pieces put in the customer's own bucket (CheckForSplits).</summary>
    public class SplitTests : InboundTest
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so both buckets are created before each test
        /// that puts scans into them or lists their keys.
        /// </summary>
        public SplitTests()
        {
            Bucket("AmazonBucketInbound");
            Bucket("customer-bucket");
        }

        /// <summary>
        /// Uploads a four-page scan under a fresh GUID key so items never share a file, then adds
        /// an inbound item flagged for splitting in the NotStarted state. A null `rule` gives an
        /// empty rule list; otherwise the rule is found again through Db so the item refers to the
        /// instance from that context. `set` runs last, so callers can override any default, such
        /// as the status or the "CASE/7" reference.
        /// </summary>
        private InboundPostItem AddSplitItem(Organization organisation, DocumentRule rule, Action<InboundPostItem> set = null)
        {
            var key = Guid.NewGuid() + ".pdf";
            Put("AmazonBucketInbound", key, Scan(null, 4));
            return AddInbound(organisation, i =>
            {
                i.IsSplitItem = true; i.SplitStatusId = (int)InboundSplitStatusTypes.NotStarted; i.NumberOfPages = 4; i.Reference = "CASE/7"; i.DocumentFileName = key;
                i.DocumentRules = rule == null ? new List<DocumentRule>() : new List<DocumentRule> { Db.DocumentRules.Find(rule.Id) };
                set?.Invoke(i);
            });
        }

        /// <summary>
        /// Downloads the object to a uniquely named temp file and counts its pages with
        /// PdfManipulator. The client and response are disposed before the count is taken.
        /// </summary>
        private static int Pages(string bucket, string key)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            using (var s3 = S3)
            using (var response = s3.GetObjectAsync(new GetObjectRequest { BucketName = bucket, Key = key }).GetAwaiter().GetResult())
                response.WriteResponseStreamToFileAsync(path, false, default).GetAwaiter().GetResult();
            return new PdfManipulator().GetPageCount(path, out _);
        }

        [Fact]
        public void ASplitItemsDocumentsGoToTheCustomersBucketOnceTheSplitIsReceived()
        {
            var organisation = AddAccount("AC1");
            Save(new InboundSplitDocumentType { Name = "Bank Statement" });
            var item = AddSplitItem(organisation, AddSplitRule(organisation));
            var splits = new InboundPostItemsSplitManager();

            // Each call adds one part and returns true. The assertion below shows that the first
            // part covers page 1, the second covers page 2, and both carry document type 1.
            Assert.True(splits.AddNewSplitItem(item.Id));
            Assert.True(splits.AddNewSplitItem(item.Id));
            var added = splits.GetSplitItems(item.Id).ToList();
            Assert.Equal(new[] { (1, 1, (int?)1), (2, 2, (int?)1) }, added.Select(s => (s.StartPage, s.EndPage, s.DocumentTypeId)));
            // The first part keeps its Id and is widened to pages 1–2. The second has no Id and no
            // type, so it becomes a new untyped part for pages 3–4.
            splits.SaveSplitConfiguration(item.Id, new[]
            {
                new InboundPostSplitItemModel { Id = added[0].Id, StartPage = 1, EndPage = 2, DocumentTypeId = 1 }, new InboundPostSplitItemModel { StartPage = 3, EndPage = 4 }
            });
            // A fresh manager still refuses to add a part once the configuration is saved, so the
            // refusal comes from stored state and not from the earlier instance.
            Assert.False(new InboundPostItemsSplitManager().AddNewSplitItem(item.Id));
            // Names the untyped part (pages 3–4) "Letter". That name, not a document type, later
            // forms its output key.
            new InboundPostItemsSplitManager().UpdateSplitDocumentName(Read(db => db.InboundPostSplitItems.Single(s => s.InboundSplitDocumentTypeId == null).Id), "Letter");
            Assert.Equal(new[] { "Bank Statement" }, splits.GetDocumentTypes().Select(t => t.Name));

            var manager = new InboundPostItemManager();
            Assert.Equal(new[] { item.Id }, manager.GetSplitItems(null, null, 10).Select(i => i.Id));
            manager.UpdateSplitStartAndEndDateTime(item.Id, new DateTime(2026, 1, 1), null);
            // The second call passes a later start, but the assertion shows the start from the
            // first call is kept. The end is taken from the second call.
            manager.UpdateSplitStartAndEndDateTime(item.Id, new DateTime(2026, 1, 2), new DateTime(2026, 1, 3));
            Assert.Equal((new DateTime(2026, 1, 1), new DateTime(2026, 1, 3)), Read(db => db.InboundPostItems.Where(i => i.Id == item.Id).ToList().Select(i => (i.SplitStartDateTime.Value, i.SplitEndDateTime.Value)).Single()));

            manager.UpdateSplitStatus(item.Id, InboundSplitStatusTypes.SplitReceived, organisation.AdministratorUserProfile_Id);
            new InboundPostItemManager().CheckForSplits();

            // Each key is the reference with '/' turned into '_', then the type name or document
            // name with spaces turned into '_', then "-1".
            Assert.Equal(new[] { "CASE_7-Bank_Statement-1.pdf", "CASE_7-Letter-1.pdf" }, Keys("customer-bucket").OrderBy(k => k));
            // Two parts of two pages each: pages 1–2 and 3–4 of the four-page scan.
            Assert.Equal(new[] { 2, 2 }, Keys("customer-bucket").Select(k => Pages("customer-bucket", k)));
            Assert.Equal((int)InboundSplitStatusTypes.SplitCompleted, Read(db => db.InboundPostItems.Find(item.Id).SplitStatusId));
            Assert.Empty(new InboundPostItemManager().GetSplitItems(null, null, 10));
            Assert.Equal(new[] { item.Id }, new InboundPostItemManager().GetAllForOrganization(organisation.Id).Select(i => i.Id));
            // The untyped part is reported to the account's administrator by mail, with its page
            // range.
            Assert.Contains(Mails(), m => m.Contains("To: admin@AC1.test") && m.Contains("Subject: Unknown documents have been received") && m.Contains("Start page: 3, End page: 4"));
        }

        [Fact]
        public void AReceivedSplitWithoutTheCustomersBucketSettingsEndsInErrorAndOneWithoutReferenceWaits()
        {
            var organisation = AddAccount("AC1");
            // Has no document rule, so there are no customer bucket settings to deliver to.
            var unconfigured = AddSplitItem(organisation, null, i => i.SplitStatusId = (int)InboundSplitStatusTypes.SplitReceived);
            var unreferenced = AddSplitItem(organisation, AddSplitRule(organisation), i => { i.SplitStatusId = (int)InboundSplitStatusTypes.SplitReceived; i.Reference = null; });
            // Both items get a single part covering all four pages, so only the missing settings
            // or reference decide the outcome.
            foreach (var item in new[] { unconfigured, unreferenced })
                Save(new InboundPostSplitItem { InboundPostItemId = item.Id, StartPage = 1, EndPage = 4, DocumentName = "All", CreatedDate = DateTime.UtcNow });

            new InboundPostItemManager().CheckForSplits();

            // Ordered by Id, the unconfigured item comes first: it ends as Failed, while the
            // unreferenced one stays SplitReceived. No file reaches the customer bucket.
            Assert.Equal(new[] { (int)InboundSplitStatusTypes.Failed, (int)InboundSplitStatusTypes.SplitReceived }, Read(db => db.InboundPostItems.OrderBy(i => i.Id).Select(i => i.SplitStatusId).ToList()));
            Assert.Empty(Keys("customer-bucket"));
        }
    }
}
