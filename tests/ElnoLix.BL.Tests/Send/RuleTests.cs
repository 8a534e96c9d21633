/*
 * Exercises PostRulesManager's rule processing end to end against the database and bucket helpers
 * inherited from SendTest. Each test first calls Poster to create a user, a batch and the
 * triggers. It then saves DocumentRule rows through Rule, built from When conditions and Action
 * entries. Run processes a PDF with the PostItemProcessInfo that Info builds. The asserts check
 * the returned RuleProcessResult, the rewritten PDF, the stored rows or bucket keys, and what
 * OverrideBatchSettings or OverrideEnvelopeSettings make of the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElnoLix.BL.Managers;
using ElnoLix.BL.Managers.API;
using ElnoLix.BL.Model;
using ElnoLix.BL.Workflows.Domain;
using ElnoLix.DL.Entities;
using ElnoLix.PDF;
using ElnoLix.Utilities.Enums;
using Xunit;

namespace ElnoLix.BL.Tests.Send
{
    /// <summary>Document rules: trigger checks, the workflow classes RuleProcessFactory makes, S3 attachments and overrides (PostRulesManager).</summary>
    public class RuleTests : SendTest
    {
        /// <summary>
        /// Set by Poster; Rule reads its OrganizationId, so Poster must run before any Rule call.
        /// </summary>
        private UserProfile user;
        /// <summary>
        /// Info and Run read its Id, so assigning a new batch sends every later Run to that batch.
        /// </summary>
        private PostBatch batch;

        /// <summary>
        /// Saves the user, then a first-class mono batch whose simplex flag is the inverse of
        /// duplex, then nine triggers that the tests address as ids 1 to 9.
        /// </summary>
        private void Poster(bool duplex = false)
        {
            user = base.Poster();
            // Rules are cached per submission id and poster for the whole run: a number of this test's own.
            batch = Save(new PostBatch { BatchIdFromClient = Guid.NewGuid(), PostedByUserProfileId = user.Id, SubmittedDate = DateTime.UtcNow, IsFirstClass = true, IsMono = true, IsSimplex = !duplex, IsDuplex = duplex, DocumentSubmissionId = Guid.NewGuid().GetHashCode() & int.MaxValue });
            // Only names are set here; the ids come from the database, and When relies on them
            // being 1 to 9.
            for (int id = 1; id <= 9; id++)
                Save(new Trigger { Name = "Trigger " + id, CreatedDate = DateTime.UtcNow });
            AddRuleTypes();
        }

        /// <summary>
        /// Builds an unsaved action on page "1"; it is stored through the Actions list of the rule
        /// it is passed to. With a null set, only the defaults apply.
        /// </summary>
        private static RuleAction Action(RuleTypes type, Action<RuleAction> set = null)
        {
            var action = new RuleAction { RuleTypeId = (int)type, Page = "1", CreatedDate = DateTime.UtcNow };
            set?.Invoke(action);
            return action;
        }

        /// <summary>
        /// trigger is the id of one of the triggers saved by Poster; set can add a page and a box
        /// for the checks that read page text.
        /// </summary>
        private static TriggerCondition When(int trigger, OperatorsType op, string text, Action<TriggerCondition> set = null)
        {
            var condition = new TriggerCondition { TriggerId = trigger, OperatorId = (int)op, Text = text, CreatedDate = DateTime.UtcNow };
            set?.Invoke(condition);
            return condition;
        }

        /// <summary>
        /// The code is "R" plus the first four hex digits of a new GUID, for example "R3f2a", so
        /// rules saved in one test do not share a code.
        /// </summary>
        private DocumentRule Rule(LogicalOperators logical, TriggerCondition[] conditions, params RuleAction[] actions) => Save(new DocumentRule
        {
            RuleCode = "R" + Guid.NewGuid().ToString("N").Substring(0, 4), OrganizationId = user.OrganizationId, ApplyTo = ApplyTo.All, ProductCategoryId = (int)ProductCategoryTypes.Send,
            LogicalOperator = logical, TriggerConditions = conditions.ToList(), Actions = actions.ToList(), CreatedDate = DateTime.UtcNow
        });

        /// <summary>
        /// OriginalFileName and Tag are the values the trigger checks in these tests match against.
        /// The envelope's zones are defaults that the zone actions are expected to replace. With a
        /// null path, Path.GetFileName returns null.
        /// </summary>
        private PostItemProcessInfo Info(string path, Action<PostItemProcessInfo> set = null)
        {
            var info = new PostItemProcessInfo
            {
                FilePath = path, FileName = Path.GetFileName(path), OriginalFileName = "invoice-march.pdf", Tag = "PB1", BatchId = batch.Id, ProcessingFolder = Root,
                Envelope = new EnvelopeModel { AddressConfiguration = new AddressConfigurationModel { WatchZoneX = 15, WatchZoneY = 15, WatchZoneWidth = 90, WatchZoneHeight = 40, WhiteZoneX = 10, WhiteZoneY = 10, WhiteZoneWidth = 100, WhiteZoneHeight = 50 } }
            };
            set?.Invoke(info);
            return info;
        }

        /// <summary>
        /// The batch is read back from Db on every call, so flags changed through Db are seen. T
        /// picks the pre- or post-processing rule classes.
        /// </summary>
        private RuleProcessResult Run<T>(string path, Action<PostItemProcessInfo> set = null) where T : class =>
            new PostRulesManager().ProcessRules<T>(path, Db.PostBatches.Find(batch.Id), Info(path, set), null);

        [Fact]
        public void ARuleWhoseTriggersAllHoldStampsAttachesFromS3AndOverridesTheBatch()
        {
            Poster();
            Bucket("AmazonBucketNameDocumentRuleFiles");
            Put("AmazonBucketNameDocumentRuleFiles", "terms.pdf", File.ReadAllBytes(Pdf("Terms and conditions")));
            // The AND rule needs both the Tag "PB1" and "invoice" in the original name, and both
            // hold. The rule saved next needs "receipt", so it must not apply.
            var applied = Rule(LogicalOperators.AND, new[] { When(1, OperatorsType.Equals, "PB1"), When(2, OperatorsType.TextContains, "invoice") },
                Action(RuleTypes.AddText, a => { a.Text = "Paid dd/MM/yyyy"; a.Font = "Arial"; a.FontSize = 10; a.FontColor = "#000000"; a.X = 20; a.Y = 250; }),
                Action(RuleTypes.SetPostageToSecondClass), Action(RuleTypes.SetPrintingToTwoSided), Action(RuleTypes.SetPrintToColour),
                Action(RuleTypes.AddAttachmentAfterLastPage, a => a.AttachmentName = "terms.pdf"));
            Rule(LogicalOperators.AND, new[] { When(1, OperatorsType.Equals, "PB1"), When(2, OperatorsType.TextContains, "receipt") }, Action(RuleTypes.SetPostageToFirstClass));
            var path = Pdf("Invoice 1", "page two");

            var result = Run<PreProcessingRuleBase>(path);

            Assert.Equal(new[] { applied.Id }, result.RuleIds);
            // Two pages of the input plus one page from terms.pdf gives 3.
            Assert.Equal(3, Pdfs.GetPageCount(path, out _));
            // The box at 15, 245 with size 100 by 20 surrounds the text placed at 20, 250. The
            // dd/MM/yyyy in the text is expected to become today's UTC date.
            Assert.Contains("Paid " + DateTime.UtcNow.ToString("dd/MM/yyyy"), Pdfs.GetBox(path, 1, 15, 245, 100, 20));
            Assert.Contains("Terms and conditions", Text(path, 3));
            // The attachment fetched from the bucket is expected not to remain in the rule files
            // folder under Root.
            Assert.Empty(Directory.GetFiles(Path.Combine(Root, "~/DocumentRuleFiles")));
            var overridden = new PostRulesManager().OverrideBatchSettings(Db.PostBatches.Find(batch.Id), result);
            // The batch starts first class, simplex and mono; the applied rule is expected to turn
            // it into second class, duplex and colour.
            Assert.Equal((false, true, false, true, true, false), (overridden.IsFirstClass, overridden.IsSecondClass, overridden.IsSimplex, overridden.IsDuplex, overridden.IsColour, overridden.IsMono));
        }

        [Fact]
        public void ARuleTheAdministratorSavedRunsAsItsRuleType()
        {
            Poster();
            // Saves the rule through DocumentRuleManager's model path instead of the entity, with
            // empty department and user lists.
            Assert.True(new DocumentRuleManager().AddRule(new DocumentRuleModel
            {
                RuleCode = "COLOUR", OrganizationId = user.OrganizationId, ProductCategoryId = (int)ProductCategoryTypes.Send, ApplyTo = ApplyTo.All, LogicalOperator = LogicalOperators.AND,
                RuleDepartments = new List<string>(), RuleUsers = new List<DocumentRuleUsersModel>(),
                TriggerConditions = new List<TriggerConditionModel> { new TriggerConditionModel { TriggerId = 1, OperatorId = (int)OperatorsType.Equals, Text = "PB1" } },
                Actions = new List<RuleActionModel> { new RuleActionModel { RuleTypeId = (int)RuleTypes.SetPrintToColour } }
            }));

            Assert.True(Run<PreProcessingRuleBase>(Pdf("Invoice 1")).Color);
        }

        [Theory]
        [InlineData(1, OperatorsType.IsNotEqualTo, "PB1", null, false)]
        [InlineData(1, OperatorsType.TextContains, "B", null, true)]
        [InlineData(2, OperatorsType.TextDoesNotContain, "invoice", null, false)]
        [InlineData(3, OperatorsType.IsGreaterThan, "2000-01-01", null, true)]
        [InlineData(3, OperatorsType.Equals, "not a date", null, false)]
        [InlineData(4, OperatorsType.IsGreaterThanOrEqualTo, "00:00:00", null, true)]
        [InlineData(5, OperatorsType.Equals, "Quarterly report", null, true)]
        [InlineData(6, OperatorsType.TextContains, "Acc", null, true)]
        [InlineData(7, OperatorsType.IsNotEqualTo, "Ann Lee", null, false)]
        [InlineData(8, OperatorsType.TextContains, "ACME", 2, true)]
        [InlineData(8, OperatorsType.TextContains, "ACME", 1, false)]
        [InlineData(8, OperatorsType.TextContains, "ACME", 3, false)]
        [InlineData(9, OperatorsType.Equals, "PB1", null, false)]
        public void EachTriggerCheckDecidesWhetherTheRuleRuns(int trigger, OperatorsType op, string text, int? page, bool runs)
        {
            // Every row builds a one-condition AND rule on a two-page PDF, with "ACME Ltd" on page
            // 2. The trigger 8 rows show the check reading only the given page; page 3 does not
            // exist.
            Poster();
            var path = Pdf("Dear customer", "ACME Ltd");
            // Title, Subject and Author are set so that rows for triggers 5 to 7 have metadata to
            // compare.
            TextSharpManipulator.SetPdfMetadata(path, "Title", "Quarterly report");
            TextSharpManipulator.SetPdfMetadata(path, "Subject", "Accounts");
            TextSharpManipulator.SetPdfMetadata(path, "Author", "Ann Lee");
            // The 100 by 20 box at 15, 15 contains the text that Pdf writes at 20, 20.
            Rule(LogicalOperators.AND, new[] { When(trigger, op, text, c => { c.Page = page; c.X = 15; c.Y = 15; c.Width = 100; c.Height = 20; }) }, Action(RuleTypes.SetPrintToColour));

            // A null Color, meaning no rule ran, counts as false.
            Assert.Equal(runs, Run<PreProcessingRuleBase>(path).Color == true);
        }

        [Fact]
        public void ATimeTriggerGivenToTheMinuteHoldsForThatWholeMinute()
        {
            Poster();
            while (DateTime.UtcNow.Second >= 50) System.Threading.Thread.Sleep(1000);
            Rule(LogicalOperators.AND, new[] { When(4, OperatorsType.Equals, DateTime.UtcNow.ToString("HH:mm")) }, Action(RuleTypes.SetPrintToColour));

            Assert.True(Run<PreProcessingRuleBase>(Pdf("a")).Color);
        }

        [Fact]
        public void AnOrRuleNeedsOneTriggerAndItemsMadeFromDataItemsGetNoRules()
        {
            Poster();
            // "PB9" does not match the Tag, but "march" is in the original file name, so the OR
            // rule runs on the second condition alone.
            Rule(LogicalOperators.OR, new[] { When(1, OperatorsType.Equals, "PB9"), When(2, OperatorsType.TextContains, "march") }, Action(RuleTypes.SetPrintToColour));
            var path = Pdf("a");

            Assert.True(Run<PreProcessingRuleBase>(path).Color);
            // Marking the item as made from a data item is expected to skip rules, leaving Color
            // null.
            Assert.Null(Run<PreProcessingRuleBase>(path, i => i.CreatedFromDataItem = true).Color);
        }

        [Fact]
        public void RulesCachedForOneOrganisationsBatchAreNotAppliedToAnotherOrganisationsBatchOfTheSameSubmission()
        {
            Poster();
            Rule(LogicalOperators.AND, new[] { When(1, OperatorsType.Equals, "PB1") }, Action(RuleTypes.SetPrintToColour));
            var path = Pdf("a");
            Assert.True(Run<PreProcessingRuleBase>(path).Color);

            // A second organisation is created through a different account number and user.
            var stranger = base.Poster(accountNumber: "AC2", email: "bob@other.test");
            // This batch reuses the first batch's DocumentSubmissionId, so it shares the
            // submission id under which rules are cached.
            batch = Save(new PostBatch { BatchIdFromClient = Guid.NewGuid(), PostedByUserProfileId = stranger.Id, SubmittedDate = DateTime.UtcNow, IsFirstClass = true, IsMono = true, IsSimplex = true, DocumentSubmissionId = batch.DocumentSubmissionId });

            Assert.Null(Run<PreProcessingRuleBase>(path).Color);
        }

        [Fact]
        public void FlagRulesSetTheirTagsAndZonesAndTheEnvelopeTakesTheZones()
        {
            // A duplex batch, so SetPrintingToOneSided has something to change, as checked at the
            // end.
            Poster(duplex: true);
            Rule(LogicalOperators.AND, new[] { When(1, OperatorsType.Equals, "PB1") },
                Action(RuleTypes.SetWatchzone, a => { a.X = 1; a.Y = 2; a.Width = 3; a.Height = 4; }), Action(RuleTypes.SetWhitezone, a => { a.X = 5; a.Y = 6; a.Width = 7; a.Height = 8; }),
                Action(RuleTypes.SetPrintToBlack), Action(RuleTypes.SetPrintingToOneSided), Action(RuleTypes.SetPostageToFirstClass), Action(RuleTypes.SetBypassPostTray),
                Action(RuleTypes.TagBRE, a => { a.Weight = 4; a.InsertTypeCode = "BRE1"; }), Action(RuleTypes.TagOfflineInsert, a => { a.Weight = 6; a.InsertTypeCode = "INS2"; }),
                Action(RuleTypes.TagCustomStock), Action(RuleTypes.TagCustomOuter, a => a.CustomOuterName = "Blue"), Action((RuleTypes)22),
                Action(RuleTypes.ChangePostTrayWaitingTime, a => a.PostTrayWaitingTimeMin = 60), Action(RuleTypes.LockAddressPosition), Action((RuleTypes)999));

            var result = Run<PreProcessingRuleBase>(Pdf("a"));
            // Info(null) is used only for its default envelope, whose zones should become the
            // rule's 1 to 8.
            var envelope = new PostRulesManager().OverrideEnvelopeSettings(Info(null).Envelope, result, batch);

            Assert.Equal((true, true, true), (result.Mono, result.Simplex, result.FirstClass));
            Assert.Equal((true, 4m, true, 6m, "INS2"), (result.BreTag, result.BreEnvelopeWeight, result.OfflineInsertTag, result.OfflineInsertWeight, result.InsertTypeCode));
            Assert.Equal((true, "Blue", true, 60, true, true), (result.CustomStock, result.CustomOuterName, result.PAFAddressChecker, result.PostTrayWaitingTimeMin, result.IsAddressLocked, result.BypassPostTray));
            var zones = envelope.AddressConfiguration;
            // The leading 1f makes the array float, matching the zone properties.
            Assert.Equal(new[] { 1f, 2, 3, 4, 5, 6, 7, 8 }, new[] { zones.WatchZoneX, zones.WatchZoneY, zones.WatchZoneWidth, zones.WatchZoneHeight, zones.WhiteZoneX, zones.WhiteZoneY, zones.WhiteZoneWidth, zones.WhiteZoneHeight });
            var overridden = new PostRulesManager().OverrideBatchSettings(Db.PostBatches.Find(batch.Id), result);
            Assert.Equal((true, false), (overridden.IsSimplex, overridden.IsDuplex));
        }

        [Fact]
        public void DuplexCoversGoOnFrontSidesAndAnAttachmentStartsOnANewSheet()
        {
            Poster(duplex: true);
            Bucket("AmazonBucketNameDocumentRuleFiles");
            Put("AmazonBucketNameDocumentRuleFiles", "head.pdf", File.ReadAllBytes(Pdf("LETTERHEAD")));
            Put("AmazonBucketNameDocumentRuleFiles", "annex.pdf", File.ReadAllBytes(Pdf("Annex")));
            Rule(LogicalOperators.AND, new[] { When(1, OperatorsType.Equals, "PB1") },
                Action(RuleTypes.AddLetterheadWatermarkEeveryFrontFacingSide, a => a.AttachmentName = "head.pdf"), Action(RuleTypes.AddAttachmentOnNewSheet, a => a.AttachmentName = "annex.pdf"));
            // Three blank pages. In duplex the fronts are pages 1 and 3. After page 3 a blank
            // back, page 4, is expected so that the annex starts a new sheet on page 5, which
            // makes 5 pages.
            var path = Pdf(null, null, null);

            Assert.False(Run<PreProcessingRuleBase>(path).HasError);

            Assert.Equal(5, Pdfs.GetPageCount(path, out _));
            // Text can return null for a page with no text, so it is replaced with an empty
            // string.
            Assert.Equal(new[] { true, false, true, false, false }, Enumerable.Range(1, 5).Select(p => (Text(path, p) ?? "").Contains("LETTERHEAD")));
            Assert.Contains("Annex", Text(path, 5));
        }

        [Fact]
        public void AttachmentsNamedOnThePageAreTakenFromTheAccountsFolder()
        {
            Poster();
            Bucket("AmazonBucketNameDocumentRuleFiles");
            // The keys sit under "AC1/", the account number Poster uses by default.
            Put("AmazonBucketNameDocumentRuleFiles", "AC1/annex.pdf", File.ReadAllBytes(Pdf("Annex A")));
            Put("AmazonBucketNameDocumentRuleFiles", "AC1/other.pdf", File.ReadAllBytes(Pdf("Other")));
            Rule(LogicalOperators.AND, new[] { When(1, OperatorsType.Equals, "PB1") },
                Action(RuleTypes.AddAttachmentAfterLastPage, a => { a.AttachmentAction = AttachmentActionTypes.PostAttachmentList; a.X = 15; a.Y = 15; a.Width = 100; a.Height = 20; }));
            var path = Pdf("Enclosed: annex.pdf");

            Run<PreProcessingRuleBase>(path);

            Assert.Equal(2, Pdfs.GetPageCount(path, out _));
            Assert.Contains("Annex A", Text(path, 2));
        }

        [Fact]
        public void PostProcessingRulesExtractDataAndFailTheDocumentAtItsFee()
        {
            Poster();
            // Config supplies the VAT rate of 20 used for AmountWithVAT.
            Config();
            Db.Packages.Single().PackageSpec.FailDocumentFee = 0.5m;
            Db.SaveChanges();
            // Links the item to this test's batch by id, with Cost 2 to be replaced by the fail
            // fee.
            var item = AddPostItem(user, PostStatusTypes.Validating, i => { i.PostBatch = null; i.PostBatchId = batch.Id; i.Cost = 2; });
            // A batch split by page is expected to yield split pages from the file name, 3 and 4
            // from "letters_00000003_00000004.pdf".
            Db.PostBatches.Find(batch.Id).IsSplittedByPage = true;
            Db.SaveChanges();
            Rule(LogicalOperators.AND, new[] { When(1, OperatorsType.Equals, "PB1") },
                Action(RuleTypes.ExtractCustomData, a => { a.CustomFieldName = "Order"; a.X = 15; a.Y = 15; a.Width = 100; a.Height = 20; }),
                Action(RuleTypes.FailDocument), Action(RuleTypes.SetPrintToColour));

            var result = Run<PostProcessingRuleBase>(Pdf("ORD-1234"), i => { i.PostItemId = item.Id; i.FileName = "letters_00000003_00000004.pdf"; });

            // Although the rule also holds SetPrintToColour, the failed document is expected to
            // get no colour setting.
            Assert.Null(result.Color);
            Assert.Equal(("Order", "ORD-1234"), Db.PostItemExtractedData.Select(d => new { d.FieldName, d.Value }).AsEnumerable().Select(d => (d.FieldName, d.Value)).Single());
            var failed = Db.PostItems.AsNoTracking().Single();
            Assert.Equal((int)PostStatusTypes.QualityCheckFailed, failed.StatusId);
            Assert.Equal((int)ReasonTypes.OrganizationRuleOrderDataExtraction, failed.DocumentErrorTypeId);
            // The fee 0.5 replaces the cost of 2, and with VAT at 20, 0.5 × 1.2 gives 0.6.
            Assert.Equal((0.5m, 0.6m), (failed.Cost, failed.AmountWithVAT));
            var error = Assert.Single(result.FileErrors);
            Assert.Equal((3, 4), (error.SplitStartPage, error.SplitEndPage));
        }

        [Fact]
        public void FailingADocumentOfAnUnsplitBatchRecordsAnErrorForTheWholeFile()
        {
            Poster();
            Config();
            var item = AddPostItem(user, PostStatusTypes.Validating, i => { i.PostBatch = null; i.PostBatchId = batch.Id; });
            Rule(LogicalOperators.AND, new[] { When(1, OperatorsType.Equals, "PB1") }, Action(RuleTypes.FailDocument));

            var result = Run<PostProcessingRuleBase>(Pdf("a"), i => { i.PostItemId = item.Id; i.FileName = "letters.pdf"; });

            var error = Assert.Single(result.FileErrors);
            // In an unsplit batch the error names the whole file, with both split pages 0.
            Assert.Equal(("letters.pdf", 0, 0), (error.OriginalFilename, error.SplitStartPage, error.SplitEndPage));
        }

        [Fact]
        public void AMatchAndMergeRuleStoresTheSecondaryDocumentAsADataItemRecalledByItsUrn()
        {
            Poster();
            Bucket("AmazonBucketName");
            // The submission is linked to the batch by sharing its BatchIdFromClient.
            var submission = Save(new DocumentSubmission { TypeId = 1, StatusId = (int)DocumentSubmissionStatusTypes.Processing, PostedByUserProfileId = user.Id, BatchIdFromClient = batch.BatchIdFromClient, CreatedDate = DateTime.UtcNow });
            Rule(LogicalOperators.AND, new[] { When(1, OperatorsType.Equals, "PB1") }, Action(RuleTypes.MatchAndMerge, a =>
            {
                a.MatchAndMergeType = MatchAndMergeTypes.SecondaryFirst; a.Text = "NO PRIMARY"; a.PageSecondaryDocumentIdentifier = "1";
                a.SecondoryDocumentIdentfierX = 15; a.SecondoryDocumentIdentfierY = 15; a.SecondoryDocumentIdentfierWidth = 100; a.SecondoryDocumentIdentfierHeight = 20;
            }));

            // The rule reads the page box for "NO PRIMARY" with the secondary-first type; the item
            // carries the submission id.
            var result = Run<PreProcessingRuleBase>(Pdf("Statement NO PRIMARY"), i => i.DocumentSubmission = new DocumentSubmissionModel { Id = submission.Id });

            Assert.True(result.IsForMatchAndMerging);
            var dataItem = Db.DataItems.AsNoTracking().Single();
            Assert.Equal((DataItemTypes.SecondaryWithoutPrimary, MatchAndMergeStatuses.Pending, batch.Id), (dataItem.DataItemType, dataItem.MatchAndMergeStatus, dataItem.PostBatchId));
            // The PDF is expected to be stored in the bucket under the data item's PDFId.
            Assert.Equal(new[] { dataItem.PDFId }, Keys("AmazonBucketName"));

            Assert.NotNull(dataItem.URN);
            // The error bucket must exist before the recall, which is expected to put the PDF
            // there under the same key.
            Bucket("AmazonBucketNameError");
            new DataItemManager().RecallItemsByUrn(new List<string> { dataItem.URN });
            Assert.Equal(MatchAndMergeStatuses.Recall, Db.DataItems.AsNoTracking().Single().MatchAndMergeStatus);
            Assert.Equal(new[] { dataItem.PDFId }, Keys("AmazonBucketNameError"));
        }
    }
}
