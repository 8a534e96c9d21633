/*
 * Exercises the send API managers. It covers saving batch preferences and post items with their
 * generated references, and weight and price calculation. It also covers fast-track checks and
 * approval against the organisation balance, delivery point lookups through an address search
 * service, and merging S3 attachments into a letter. Priced gives a poster whose package sets
 * every price used in the price assertions. Batch saves a first-class mono simplex batch, which an
 * optional callback can adjust.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElnoLix.BL.Managers.API;
using ElnoLix.BL.Model;
using ElnoLix.BL.Workflows.Domain;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;
using Xunit;

namespace ElnoLix.BL.Tests.Send
{
    /// <summary>Post items saved, priced and fast-tracked (PostAPIManager); custom attachments (CustomAttachmentsManager).</summary>
    public class PostApiTests : SendTest
    {
        private UserProfile Priced() => Poster(s =>
        {
            s.PostToUkFirstClassPrice = 0.85m; s.PostToUkSecondClassPrice = 0.65m; s.PostToEurope21to100gPrice = 2.5m;
            s.PrintBlackPerPagePrice = 0.1m; s.PrintBlackSingleSidedPerAdditionalPagePrice = 0.02m; s.PrintColourPerPagePrice = 0.3m;
            s.OfflineInsertPrice = 0.05m; s.BREPrice = 0.2m; s.DREPrice = 0.3m; s.C4Fee = 0.4m; s.ManualHandlingFee = 1m; s.BundlingFee = 0.15m;
            s.FastTrackingPrice = 2m;
        });

        /// <summary>
        /// The optional callback changes the batch, for example to duplex or to carry a DRE.
        /// </summary>
        private PostBatch Batch(UserProfile user, Action<PostBatch> set = null) =>
            Save(new PostBatch { BatchIdFromClient = Guid.NewGuid(), PostedByUserProfileId = user.Id, SubmittedDate = DateTime.UtcNow, IsFirstClass = true, IsMono = true, IsSimplex = true, UniquenessHash = "h1" }, set);

        [Fact]
        public void PreferencesAndAnItemAreSavedWithItsReferenceRulesAndHistory()
        {
            var user = Priced();
            var rule = Save(new DocumentRule { RuleCode = "R1", OrganizationId = user.OrganizationId, CreatedDate = DateTime.UtcNow });
            var manager = new PostAPIManager();
            // SavePreferences returns the stored batch; its second-class colour simplex choices
            // shape the document reference checked below.
            var batch = manager.SavePreferences(new PostBatchModel { PostedByUserProfileId = user.Id, BatchIdFromClient = Guid.NewGuid(), SubmittedDate = DateTime.UtcNow, IsSimplex = true, IsColour = true, IsSecondClass = true });

            // SavePostItem returns the new item's id and links the listed rule ids to the item.
            int id = manager.SavePostItem(new PostItemModel { PostBatchId = batch.Id, UniqueNumberReference = "URN7", PageCount = 3, AmountWithVAT = 1.2m, StatusId = (int)PostStatusTypes.Validating, CreatedDate = DateTime.UtcNow, RuleIDs = new List<int> { rule.Id } });

            var item = Db.PostItems.Include("DocumentRules").Single(i => i.Id == id);
            // The reference joins these parts in order: the account number, eight digits, three
            // two-digit groups joined by hyphens, the URN, a code fixed by the batch preferences,
            // the page count padded to two digits (3 gives 03), and the VAT amount with two
            // decimals (1.2 gives 1.20).
            Assert.Matches(@"^AC1_\d{8}_\d\d-\d\d-\d\d_URN7_SC2_03_1\.20\.pdf$", item.UniqueDocumentReference);
            Assert.Equal(new[] { rule.Id }, item.DocumentRules.Select(r => r.Id));
            // An item saved without a reference gets one as it is stored, and its document reference names it.
            manager.SaveUnsuccessfulItemList(batch.Id, 3, 1.2m, new List<PostItemModel> { new PostItemModel { PostBatchId = batch.Id, StatusId = (int)PostStatusTypes.Failed } });
            var failed = Db.PostItems.AsNoTracking().Single(i => i.Id != id);
            Assert.Matches(@"^\w{20,}$", failed.UniqueNumberReference);
            Assert.EndsWith($"_{failed.UniqueNumberReference}_SC2_03_1.20.pdf", failed.UniqueDocumentReference);
            // The item saved through SavePostItem has exactly one history row, holding the status
            // it was saved with.
            Assert.Equal((int)PostStatusTypes.Validating, Db.PostStatusHistory.Single(h => h.PostItemId == id).StatusId);
            // Saving items stamps the organisation's last-sent date.
            Assert.NotNull(Db.Organizations.AsNoTracking().Single().LastItemSentDate);
            Assert.False(manager.CheckUniqueness("h1") && !manager.CheckUniqueness("h2"));
        }

        [Fact]
        public void WeightAndPriceFollowSheetsClassDestinationAndTags()
        {
            // Config supplies the 5 g A4 sheet weight and the 20% VAT used below.
            Config();
            var user = Priced();
            var manager = new PostAPIManager();
            // This batch is duplex, so pages share sheets, and its DRE flag adds the DRE price in
            // the second price check.
            var duplex = Batch(user, b => { b.IsSimplex = false; b.IsDuplex = true; b.HasDRE = true; });
            var simplex = Batch(user);

            // Five pages duplex make 3 sheets at 5 g each; adding the 10 g envelope and the 4 g
            // BRE envelope gives 29. The 7 g offline insert weight is not part of this total.
            Assert.Equal(3 * 5 + 10 + 4m, manager.CalculateWeight(new EnvelopeModel { Weight = 10 }, duplex.Id, 5, new RuleProcessResult { BreTag = true, BreEnvelopeWeight = 4, OfflineInsertWeight = 7 }));
            // First class at 30 g to a local address gives postage 0.85 and the C4 fee 0.40. Print
            // is 0.24, which is two pages at 0.10 + 0.02 each.
            var cost = manager.CalculatePrice(simplex.Id, 30, 2, DestinationCode.Local, true, true, "C4", true);
            Assert.Equal((0.85m, 2 * 0.12m, 0.4m), (cost.PostagePrice, cost.PrintPrice, cost.EnvelopePrice));
            // The total also adds the offline insert (0.05), BRE (0.2) and bundling (0.15) prices,
            // 1.89 in all.
            Assert.Equal(0.85m + 0.24m + 0.05m + 0.2m + 0.4m + 0.15m, cost.Cost);
            cost = manager.CalculatePrice(duplex.Id, 100, 59, DestinationCode.Eu, false, false, "C5", null);
            // Duplex pages cost 0.10 each with no single-sided surcharge. With the Europe 21–100 g
            // rate, the batch's DRE price and the manual handling fee, the total is 2.5 + 5.9 +
            // 0.3 + 1 = 9.7.
            Assert.Equal(2.5m + 59 * 0.1m + 0.3m + 1m, cost.Cost);
            // A 751 g international item throws rather than returning a cost.
            Assert.Throws<InvalidOperationException>(() => manager.CalculatePrice(duplex.Id, 751, 1, DestinationCode.International, false, false, "C5", null));
            // With the 20% VAT from Config, 1.00 becomes 1.20.
            Assert.Equal(1.2m, manager.CalculateTotalAmountWithVAT(1m));
        }

        [Fact]
        public void FastTrackingChargesTheBalanceOrAsksForATopUp()
        {
            Config(c => { c.EarlyCutOffTime = TimeSpan.Zero; c.FastTrackingCutOffTime = new TimeSpan(23, 59, 59); });
            var user = Priced();
            var other = AddUser(Db.Organizations.Single(), "bob@acme.test");
            // This 4.00 top-up is the organisation's whole balance.
            Save(new BalanceHistory { OrganizationId = user.OrganizationId, TransactionTypeId = (int)TransactionTypes.TopUp, TransactionAmount = 4, TransactionDate = DateTime.UtcNow });
            var validated = AddPostItem(user, PostStatusTypes.Validated, i => { i.Cost = 1; i.AmountWithVAT = 1.2m; });
            var done = AddPostItem(user, PostStatusTypes.Validated, i => i.IsFastTracked = true);
            var others = AddPostItem(other, PostStatusTypes.Validated);
            // Item ids are passed to the manager Base64-encoded.
            var ids = new[] { validated, done, others }.Select(i => StringHelper.Base64Encode(i.Id.ToString())).ToList();
            var manager = new PostAPIManager();

            var check = manager.CanFastTrackItems(ids, user.Id);

            Assert.Equal((1, 1, 1), (check.AlreadyFastTrackedItemsCount, check.OthersItemsCount, check.InvalidStatusCount));
            // The total is 3.00: the validated item's cost of 1 plus the 2.00 fast-tracking price.
            // With 20% VAT this is 3.60, which the 4.00 balance covers.
            Assert.Equal((3m, 3.6m, true), (check.TotalPriceWithoutVAT, check.TotalPriceWithVAT, check.SufficientBalance));
            if (!check.Settings.CanFastrack)
                return; // weekends and holidays: nothing is fast-tracked

            // An empty string means the approval went through.
            Assert.Equal("", manager.ApproveFastTrack(ids, user.Id));
            var item = Db.PostItems.AsNoTracking().Single(i => i.Id == validated.Id);
            // The item moves on to DropOffing, and its cost and amount are replaced by the
            // fast-tracked totals.
            Assert.Equal((true, (int)PostStatusTypes.DropOffing, 3m, 3.6m), (item.IsFastTracked, item.StatusId, item.Cost, item.AmountWithVAT));
            // The charge is recorded against the item in the balance history.
            Assert.Equal(3.6m, Db.BalanceHistories.AsNoTracking().Single(h => h.PostItemId == item.Id).TransactionAmount);

            var second = AddPostItem(user, PostStatusTypes.Validated, i => i.AmountWithVAT = 1.2m);
            // Only 0.40 of the balance is left, less than this item's 1.20. Approval returns the
            // top-up message, leaves the item not fast-tracked and raises an insufficient-funds
            // notification.
            Assert.Equal(ReasonTypes.TopupMessageGeneralWrongStatus.GetDescription(), manager.ApproveFastTrack(new[] { StringHelper.Base64Encode(second.Id.ToString()) }, user.Id));
            Assert.False(Db.PostItems.AsNoTracking().Single(i => i.Id == second.Id).IsFastTracked);
            Assert.Equal("Insufficient funds", Db.Notifications.Single().Title);
        }

        [Fact]
        public void DeliveryPointSuffixIsTheBestAddressHitAboveTheThreshold()
        {
            // Both addresses share a postcode; the second one is the address the item describes.
            using (var addresses = Addresses(
                new AddressServices.Address { Line1 = "16 High Street", PostTown = "Leeds", Postcode = "LS1 1AA", DeliveryPointSuffix = "2B" },
                new AddressServices.Address { Line1 = "Flat 2", Line2 = "The Mill", Line3 = "14 High Street", PostTown = "Leeds", Postcode = "LS1 1AA", DeliveryPointSuffix = "1A" }))
            {
                // The template's placeholders are filled from the item, and PAFThresholdMin sets
                // the lowest score a hit may have to be used.
                var configuration = Save(new InternalConfiguration { PAFQuery = "{\"query\":{\"match\":{\"address\":\"{FULL_ADDRESS}|{BUILDING_NUMBER}|{POST_CODE}\"}}}", PAFThresholdMin = 2 });
                // The address holds a comma, quotes and line breaks, and the postcode has no
                // space.
                var item = new PostItemModel { Address = "Flat 2, \"The Mill\"\n14 High Street\nLeeds LS11AA", PostCode = "LS11AA", Recipient = "A Smith" };
                // A found suffix is returned only while this variable is true; the finally block
                // clears it again.
                Environment.SetEnvironmentVariable("IS_DELIVERY_POINT_SUFFIX_ENABLED", "true");
                try
                {
                    Assert.Equal("1A", new PostAPIManager().GetDeliveryPointSuffix(item, false).DeliveryPointSuffix);
                    // In the request the punctuation is dropped and line breaks become spaces. 2
                    // is taken as the building number, and the postcode is sent in its spaced
                    // form, LS1 1AA.
                    Assert.Equal("POST /paf/_search {\"query\":{\"match\":{\"address\":\"Flat 2 The Mill 14 High Street Leeds LS11AA|2|LS1 1AA\"}}}", addresses.Requests.Last());
                    configuration.PAFThresholdMin = 12;
                    Db.SaveChanges();
                    // With the threshold raised to 12, the best hit, scoring 11, is not used. The
                    // suffix falls back to 9Z, but the score is still reported.
                    var low = new PostAPIManager().GetDeliveryPointSuffix(item, false);
                    Assert.Equal(("9Z", (double?)11), (low.DeliveryPointSuffix, low.Score));
                    // With the second argument true, the same item gives XY11.
                    Assert.Equal("XY11", new PostAPIManager().GetDeliveryPointSuffix(item, true).DeliveryPointSuffix);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("IS_DELIVERY_POINT_SUFFIX_ENABLED", null);
                }
                // Without the variable, the lookup gives the same fallback as a hit below the
                // threshold.
                Assert.Equal("9Z", new PostAPIManager().GetDeliveryPointSuffix(item, false).DeliveryPointSuffix);
            }
        }

        [Fact]
        public void CustomAttachmentsFromS3AreAppendedOnFrontSidesUnlessPasswordProtected()
        {
            var user = Priced();
            // Attachments are read from the bucket named by this setting.
            Bucket("AmazonBucketCustomAttachmentsPreflighted");
            Put("AmazonBucketCustomAttachmentsPreflighted", "cv.pdf", File.ReadAllBytes(Pdf("Curriculum", "vitae")));
            var locked = Pdf("Secret");
            // Setting a user password and saving makes this the password-protected attachment.
            using (var document = PdfSharp.Pdf.IO.PdfReader.Open(locked))
            {
                document.SecuritySettings.UserPassword = "pw";
                document.Save(locked);
            }
            Put("AmazonBucketCustomAttachmentsPreflighted", "locked.pdf", File.ReadAllBytes(locked));
            var letter = Pdf("Letter");
            var manager = new CustomAttachmentsManager();

            // For a duplex batch the letter gains a page, so the two-page attachment starts on a
            // front side. That gives 1 + 1 + 2 = 4 pages, with the attachment's first page third.
            Assert.True(manager.ProcessAttachments(letter, new List<string> { "cv.pdf" }, Root, Batch(user, b => { b.IsSimplex = false; b.IsDuplex = true; }), out var attachments, out var reason, out _));

            Assert.Equal(4, Pdfs.GetPageCount(letter, out _));
            Assert.Contains("Curriculum", Text(letter, 3));
            var attachment = Assert.Single(attachments);
            Assert.Equal(("cv.pdf", 2), (attachment.FileName, attachment.PageCount));
            // The call returns false because of the locked file, and the message numbers
            // attachments from 1 in list order.
            Assert.False(manager.ProcessAttachments(Pdf("Letter"), new List<string> { "cv.pdf", "locked.pdf" }, Root, Batch(user), out attachments, out reason, out var messages));
            Assert.Equal(ReasonTypes.PasswordProtectedPDFAttachment, reason);
            Assert.Equal(new[] { "Cannot process as attachment number 2 is password protected." }, messages);
        }
    }
}
