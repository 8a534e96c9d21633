/*
 * Tests cost-of-goods snapshots from CogsManager, analytics rows from BigQueryManager and their
 * JSON-lines export from JsonManager. The constructor seeds one Cogs row for each goods type from
 * 1 to 29, with each price derived from the type number. An expected snapshot value therefore
 * shows which goods type and volume tier the code picked. Tests add items with chosen batch times,
 * classes, envelopes and weights, then compare prices, cost totals, margins and which items a
 * snapshot or analytics window takes.
 */
using System;
using System.IO;
using System.Linq;
using ElnoLix.BL.Managers;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ElnoLix.BL.Tests.Billing
{
    public class CostingTests : BillingTest
    {
        public CostingTests()
        {
            // Goods type n costs n/100 fixed; its volume tier k (0 for 1-249, 1 for 250-499, ...) costs n + k/10.
            for (int n = 1; n <= 29; n++)
                Db.Cogs.Add(new Cogs { GoodsTypeId = n, Fixed = n / 100m, From1To249 = n, From250To499 = n + .1m, From500To749 = n + .2m, From750To999 = n + .3m,
                    From1000To1999 = n + .4m, From2000To2499 = n + .5m, From2500To4999 = n + .6m, From5000To9999 = n + .7m, From10000To24999 = n + .8m,
                    From25000 = n + .9m, CreatedDate = DateTime.UtcNow });
            // One save for all 29 rows.
            Db.SaveChanges();
        }

        [Fact]
        public void DailySnapshotPricesEachBandByTheDaysVolumeAndLinksTheDaysItems()
        {
            var now = new DateTime(2026, 3, 4, 10, 0, 0);
            var first = AddSender();
            var second = AddSender("A2601002");
            var firstClass = new PostBatch { BatchIdFromClient = Guid.NewGuid(), PostedByUserProfileId = first.Id, IsFirstClass = true, SubmittedDate = now };
            // Exactly 250 items, the lowest count of the 250-499 tier.
            Db.PostItems.AddRange(Enumerable.Range(0, 250).Select(i => new PostItem
            {
                UniqueNumberReference = "F" + i, CreatedDate = now, BatchedDate = now.AddHours(-1), Weight = 50, Envelope = "C5", PostBatch = firstClass
            }));
            Db.SaveChanges();
            // Batched at the snapshot time, so it counts toward the day and gets linked.
            AddItem(second, "AT-END", set: i => { i.PostBatch.IsFirstClass = false; i.PostBatch.IsSecondClass = true; i.Weight = 300; i.Envelope = "C4"; i.BatchedDate = now; });
            // Batched the day before, so neither counted nor linked.
            AddItem(second, "AT-START", set: i => { i.PostBatch.IsFirstClass = false; i.PostBatch.IsSecondClass = true; i.Weight = 300; i.Envelope = "C4"; i.BatchedDate = now.AddDays(-1); });

            var snapshot = new CogsManager().CreateCurrentCogs(now);

            // 10.1 is goods type 10 in tier 1, as n + k/10 gives.
            Assert.Equal(10.1m, snapshot.FirstClass0To100g);    // 250 items: the second tier
            Assert.Equal(18m, snapshot.SecondClassLL251To500g); // one item: the first tier
            Assert.Equal(11m, snapshot.FirstClassLL0To100g);     // no item: the first tier too
            // PaperStandard takes type 1's fixed price, 1/100.
            Assert.Equal(.01m, snapshot.PaperStandard);
            // Type 29's fixed price, 29/100.
            Assert.Equal(.29m, snapshot.RoWLL500To760g);
            // The 250 first-class items plus AT-END.
            Assert.Equal(251, Db.PostItems.Count(p => p.CurrentCogsId == snapshot.Id));
            // AsNoTracking reads the stored column rather than the tracked entity.
            Assert.Null(Db.PostItems.AsNoTracking().Single(p => p.UniqueNumberReference == "AT-START").CurrentCogsId);
        }

        [Fact]
        public void AnEditedPriceIsTakenByTheNextSnapshot()
        {
            var cogs = new CogsManager();
            var paper = cogs.GetCogs().Single(c => c.GoodsType == GoodsTypes.PaperStandard);
            // Only Fixed is changed, and GetCogs by id and a snapshot taken without a time both
            // see the new value.
            cogs.UpdateCogs(new EditCogsModel { Id = paper.Id, GoodsType = GoodsTypes.PaperStandard, Fixed = 0.07m });
            Assert.Equal(0.07m, cogs.GetCogs(paper.Id).Fixed);
            Assert.Equal(0.07m, cogs.CreateCurrentCogs().PaperStandard);
        }

        [Fact]
        public void AnalyticsRowsCarryTheDaysCogsAndMarginAndAreWrittenOneJsonObjectALine()
        {
            var day = DateTime.UtcNow.Date.AddDays(-1);
            var item = AddItem(AddSender(), "BQ1", set: i =>
            {
                // Created and batched on the window's day, with a batch status set, so this item
                // gets costed.
                i.CreatedDate = day.AddHours(9); i.BatchedDate = day.AddHours(10); i.BatchStatusId = 3;
                i.Cost = 2m; i.DestinationCode = DestinationCode.Local; i.PageCount = 2; i.Weight = 50;
            });
            Save(new PostItemExtractedData { PostItemId = item.Id, FieldName = "Ref", Value = "12", CreatedDate = day });
            // Created after the item was batched, on the same day. Its prices feed the item's cost
            // row.
            Save(new CurrentCogs { CreatedDate = day.AddHours(11), PaperStandard = .1m, PrintingBlack = .05m, C5Envelope = .02m, C4Envelope = .04m, DRE = 1, BRE = 1, FirstClass0To100g = .8m });

            var model = Assert.Single(new BigQueryManager().GetPostItemBigQueryModels(day, day.AddDays(1)));
            Assert.Equal(.8m, model.COGS_Postage);
            Assert.Equal(.1m, model.COGS_Print);
            // Print is 2 pages × .05 = .10, matching COGS_Print.
            Assert.Equal(1.02m, model.COGS_Total); // paper .10 + print 2 x .05 + C5 envelope .02 + postage .80
            Assert.Equal(.98m, model.MarginAmount);
            // Margin .98 on a cost of 2 is 49%.
            Assert.Equal(49m, model.MarginPercent);
            Assert.Equal("1st", model.Postage);
            Assert.Equal("LOC", model.DestinationCode);
            // The extracted field's name and value, joined by a comma.
            Assert.Equal("Ref, 12", model.ExtractedCustomData);
            Assert.Equal("Pro", model.PlanName);

            // A fresh temp folder per run, so the file read back is this run's.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bq-" + Guid.NewGuid())).FullName;
            // Returns the file name without ".json". Two copies of the model give two lines, one
            // JSON object each.
            var name = new JsonManager().GenerateJsonFromPostItems(new[] { model, model }.ToList(), folder);
            var lines = File.ReadAllLines(Path.Combine(folder, name + ".json"));
            Assert.Equal(2, lines.Length);
            Assert.Equal("BQ1", (string)JObject.Parse(lines[1])["UniqueNumberReference"]);
        }

        [Fact]
        public void AnalyticsAlsoTakeItemsUpdatedInTheWindowAndArchivedOnes()
        {
            var day = DateTime.UtcNow.Date.AddDays(-1);
            var sender = AddSender();
            AddItem(sender, "NEW", set: i => i.CreatedDate = day.AddHours(1));
            // Created before the window but updated inside it, so only updatedItemsIncluded brings
            // it in.
            AddItem(sender, "UPDATED", set: i => { i.CreatedDate = day.AddDays(-3); i.UpdatedDate = day.AddHours(2); });
            // Neither created nor updated in the window, so it is left out.
            AddItem(sender, "UNTOUCHED", set: i => i.CreatedDate = day.AddDays(-3));
            Save(new ArchivedPostItem
            {
                UniqueNumberReference = "ARCH", StatusId = (int)PostStatusTypes.Posted, CreatedDate = day.AddHours(3),
                ArchivedPostBatch = new ArchivedPostBatch { BatchIdFromClient = Guid.NewGuid(), PostedByUserProfileId = sender.Id, SubmittedDate = day }
            });
            var analytics = new BigQueryManager();

            var rows = analytics.GetPostItemBigQueryModels(day, day.AddDays(1), updatedItemsIncluded: true, includeArchived: true);

            Assert.Equal(new[] { "ARCH", "NEW", "UPDATED" }, rows.Select(r => r.UniqueNumberReference).OrderBy(u => u));
            // Lists only the rows taken for an update, not new or archived ones.
            Assert.Equal(new[] { "UPDATED" }, analytics.UpdatedPostItemsURNs);
            Assert.Null(rows.Single(r => r.UniqueNumberReference == "NEW").COGS_Total); // not batched: no cost of goods
        }
    }
}
