/*
 * Checks how scanned PDFs become received items. Each test seeds accounts, members and send items,
 * drops scans into the scanned bucket with Put, and runs InboundPostItemManager.CheckForNewPost.
 * It then reads back the bucket keys, the stored InboundPostItems, balance history, shares and
 * mails. The file-name prefix picks the outcome: an account number before the underscore files the
 * scan to that account, an unknown or absent prefix sends it to error/, and a name such as
 * A9999999_ marks a DRE scan. The last test calls InboundPostRulesManager.ProcessRules directly to
 * pin down how receive rules match a file name.
 */
using System;
using System.Linq;
using ElnoLix.BL.Managers;
using ElnoLix.BL.Managers.API;
using ElnoLix.Utilities.Enums;
using Xunit;

namespace ElnoLix.BL.Tests.Inbound
{
    /// <summary>Scanned mail taken in from the scanned-inbound bucket (InboundPostItemManager.CheckForNewPost / ProcessNewInbound).</summary>
    public class IngestTests : InboundTest
    {
        /// <summary>
        /// xUnit builds a new instance for every fact, so both buckets exist before each test runs
        /// CheckForNewPost, which lists the scanned bucket and files the documents into the inbound
        /// one.
        /// </summary>
        public IngestTests()
        {
            Bucket("AmazonBucketInboundScanned");
            Bucket("AmazonBucketInbound");
        }

        [Fact]
        public void AScanMatchingTheSplitRuleBecomesAChargedSplitItemSharedWithTheCaseHandler()
        {
            var organisation = AddAccount("AC1");
            var caseHandler = AddMember(organisation, "case@ac1.test");
            var sent = AddSendItem(AddMember(organisation, "clerk@ac1.test"), ("Case ID", " CASE-7 "), ("Case Handler", "Case@AC1.test"));
            var rule = AddSplitRule(organisation);
            // The split scan carries the send item's reference, which links it to that send item;
            // with no page count given it comes out as three pages below, while the letter has no
            // reference and two pages.
            Put("AmazonBucketInboundScanned", "AC1_split.pdf", Scan(sent.UniqueNumberReference));
            Put("AmazonBucketInboundScanned", "AC1_letter.pdf", Scan(null, 2));

            new InboundPostItemManager().CheckForNewPost();

            // Every processed scan leaves the scanned bucket, and each stored DocumentFileName
            // matches a key in the inbound bucket.
            Assert.Empty(Keys("AmazonBucketInboundScanned"));
            var items = Read(db => db.InboundPostItems.Include("DocumentRules").OrderBy(i => i.Id).ToList());
            Assert.Equal(items.Select(i => i.DocumentFileName).OrderBy(k => k), Keys("AmazonBucketInbound").OrderBy(k => k));
            var split = items.Single(i => i.OriginalFileName == "AC1_split.pdf");
            // The split item is Received, flagged as split with split status NotStarted, and
            // linked to the send item found through its reference.
            Assert.Equal((organisation.Id, (int)InboundPostStatusTypes.Received, true, (int)InboundSplitStatusTypes.NotStarted, sent.Id),
                (split.OrganizationId.Value, split.StatusId, split.IsSplitItem, split.SplitStatusId, split.PostItemId.Value));
            // Pricing as asserted: three pages cost 1.5, or 1.8 with VAT (1.5 × 1.2), and both
            // items are paid during ingest.
            Assert.Equal((3, 1.5m, 1.8m, true, "Mr Sender", "CASE-7"), (split.NumberOfPages, split.Cost, split.AmountWithVAT, split.IsPaid, split.Sender, split.Reference));
            // Only the split rule added above is recorded as matched.
            Assert.Equal(new[] { rule.Id }, split.DocumentRules.Select(r => r.Id));
            var letter = items.Single(i => i.OriginalFileName == "AC1_letter.pdf");
            Assert.Equal((false, 2, 1.2m, true, null), (letter.IsSplitItem, letter.NumberOfPages, letter.AmountWithVAT, letter.IsPaid, letter.PostItemId));
            // Each charge is one PostExpense balance entry; ordered by amount, they are the
            // letter's 1.2 and the split's 1.8, both with VAT.
            Assert.Equal(new[] { 1.2m, 1.8m }, Read(db => db.BalanceHistories.Where(b => b.TransactionTypeId == (int)TransactionTypes.PostExpense).OrderBy(b => b.TransactionAmount).Select(b => b.TransactionAmount).ToList()));
            // Exactly one share is created: the split item goes to the case handler named in the
            // send item, typed ShareCase, and that handler gets a notification mail.
            var share = Read(db => db.InboundPostItemShares.Single());
            Assert.Equal((split.Id, caseHandler.Id, (int)ShareTypes.ShareCase), (share.InboundPostItemId, share.SharedWithUserProfileId, share.ShareType));
            Assert.Contains(Mails(), m => m.Contains("To: case@ac1.test") && m.Contains("Subject: Receive item has been shared with you")
                && m.Contains("The receive item " + split.UniqueNumberReference + " has been shared with you"));
            Assert.NotEqual(split.UniqueNumberReference, letter.UniqueNumberReference);
            var admin = Db.UserProfiles.Find(organisation.AdministratorUserProfile_Id);
            // The letter must be Read before an original can be requested. An empty result means
            // no warnings came back even though the item is new.
            new InboundPostItemManager().MarkAsRead(letter.UniqueNumberReference, admin);
            Assert.Empty(new InboundPostItemManager().RequestOriginals(new[] { Enc(letter.Id) }, admin)); // received today, not 60 days ago
        }

        [Fact]
        public void AScanLinkedToAnotherAccountsSendItemWaitsUnchargedAsAnExceptionUntilApproved()
        {
            var organisation = AddAccount("AC1");
            var other = AddSendItem(AddMember(AddAccount("AC2"), "bob@ac2.test"));
            // The scan is filed under AC1 by its name but carries the reference of a send item
            // that belongs to AC2.
            Put("AmazonBucketInboundScanned", "AC1_1.pdf", Scan(other.UniqueNumberReference, 2));
            var manager = new InboundPostItemManager();

            manager.CheckForNewPost();

            var item = Read(db => db.InboundPostItems.Single());
            // Such a mismatch keeps the item under AC1 but holds it as AwaitingApproval and
            // unpaid.
            Assert.Equal(((int?)organisation.Id, (int)InboundPostStatusTypes.AwaitingApproval, false), (item.OrganizationId, item.StatusId, item.IsPaid));
            // Held items appear in GetExceptions (called here with two nulls and 10) and are left
            // out of the account's own list, and no charge exists yet.
            Assert.Equal(item.Id, manager.GetExceptions(null, null, 10).Single().Id);
            Assert.Empty(manager.GetAllForOrganization(organisation.Id));
            Assert.False(Read(db => db.BalanceHistories.Any(b => b.InboundItemId == item.Id)));

            // Approval moves the item to Received and charges it only then: one balance entry of
            // 1.2 for the two pages.
            new InboundPostItemManager().Approve(new[] { Enc(item.Id) });

            item = Read(db => db.InboundPostItems.Single());
            Assert.Equal(((int)InboundPostStatusTypes.Received, true), (item.StatusId, item.IsPaid));
            Assert.Equal(1.2m, Read(db => db.BalanceHistories.Single(b => b.InboundItemId == item.Id).TransactionAmount));
        }

        [Fact]
        public void ScansWithoutAnAccountAreSetAsideAndAnUnlinkedDreScanIsKeptWithoutOne()
        {
            AddAccount("AC1");
            // Three cases: no account prefix, an unknown prefix, and a DRE-style name without a
            // send reference.
            Put("AmazonBucketInboundScanned", "scan.pdf", Scan(null));
            Put("AmazonBucketInboundScanned", "ZZ9_scan.pdf", Scan(null));
            Put("AmazonBucketInboundScanned", "A9999999_scan.pdf", Scan(null));

            new InboundPostItemManager().CheckForNewPost();

            // Rejected scans are moved to error/ inside the scanned bucket, with the reason
            // appended to the base name. Ordinal ordering puts the uppercase Z before the
            // lowercase s.
            Assert.Equal(new[] { "error/ZZ9_scan_Invalid-Account.pdf", "error/scan_Invalid-PDF-Filename.pdf" }, Keys("AmazonBucketInboundScanned").OrderBy(k => k, StringComparer.Ordinal));
            var dre = Read(db => db.InboundPostItems.Single());
            // The unlinked DRE scan is kept with no account, awaiting approval, at zero cost.
            Assert.Equal(("A9999999_scan.pdf", (int?)null, true, (int)InboundPostStatusTypes.AwaitingApproval, 0m), (dre.OriginalFileName, dre.OrganizationId, dre.IsDRE, dre.StatusId, dre.Cost));
        }

        [Fact]
        public void ADreScanGoesToTheSendersAccountAndIsSharedWithTheSenderWithoutInboundAccess()
        {
            var organisation = AddAccount("AC1");
            var sender = AddMember(organisation, "clerk@ac1.test");
            var sent = AddSendItem(sender);
            // A DRE scan that carries a send reference is filed to the account that owns that send
            // item.
            Put("AmazonBucketInboundScanned", "A9999999_1.pdf", Scan(sent.UniqueNumberReference, 2));

            new InboundPostItemManager().CheckForNewPost();

            var item = Read(db => db.InboundPostItems.Single());
            // It is charged at once: two pages cost 2, or 2.4 with VAT, unlike the 1.2 with VAT
            // for an ordinary two-page scan.
            Assert.Equal(((int?)organisation.Id, true, (int)InboundPostStatusTypes.Received, 2m, 2.4m, true), (item.OrganizationId, item.IsDRE, item.StatusId, item.Cost, item.AmountWithVAT, item.IsPaid));
            var share = Read(db => db.InboundPostItemShares.Single());
            // The sender was added without inbound access, and the share to them is typed
            // ShareInbound rather than ShareCase.
            Assert.Equal((sender.Id, (int)ShareTypes.ShareInbound), (share.SharedWithUserProfileId, share.ShareType));
        }

        [Fact]
        public void ReceiveRulesMatchOnAllOrAnyOfTheirConditionsAndOnlyTheAccountsLiveSplitRuleSplits()
        {
            var organisation = AddAccount("AC1");
            // The AND rule needs both conditions and the OR rule either one. The third rule cannot
            // match, because its Equals other.pdf fails.
            var all = AddReceiveRule(organisation, LogicalOperators.AND, (int)RuleTypes.SplitAndUploadToS3, "b", (OperatorsType.TextContains, "_split"), (OperatorsType.TextDoesNotContain, "draft"));
            var any = AddReceiveRule(organisation, LogicalOperators.OR, 1, "b", (OperatorsType.Equals, "other.pdf"), (OperatorsType.TextContains, "AC1"));
            AddReceiveRule(organisation, LogicalOperators.AND, (int)RuleTypes.SplitAndUploadToS3, "b", (OperatorsType.TextContains, "_split"), (OperatorsType.Equals, "other.pdf"));
            // Of the split rules added here, one is deleted, one belongs to AC2 and one is moved
            // to the Send product category. None of them should count for AC1, and the changes are
            // saved before the rule manager reads them.
            Db.DocumentRules.Find(AddSplitRule(organisation).Id).IsDeleted = true;
            AddSplitRule(AddAccount("AC2"));
            Db.DocumentRules.Find(AddSplitRule(organisation).Id).ProductCategoryId = (int)ProductCategoryTypes.Send;
            Db.SaveChanges();

            // AC1_split.pdf meets both AND conditions and the OR rule's contains-AC1 condition.
            // The draft name fails the does-not-contain condition, so only the OR rule matches it.
            var split = new InboundPostRulesManager().ProcessRules("AC1_split.pdf", organisation.Id);
            var draft = new InboundPostRulesManager().ProcessRules("AC1_split_draft.pdf", organisation.Id);

            // The split flag follows the matched rule of type SplitAndUploadToS3. The excluded
            // split rules add no ids, so the draft is not split.
            Assert.Equal(new[] { all.Id, any.Id }, split.RuleIds);
            Assert.True(split.IsSplitItem);
            Assert.Equal(new[] { any.Id }, draft.RuleIds);
            Assert.False(draft.IsSplitItem);
        }
    }
}
