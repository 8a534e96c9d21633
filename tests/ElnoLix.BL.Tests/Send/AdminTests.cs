/*
 * Exercises administration managers against the test database: a document rule is added, read
 * back, edited, matched to a batch and deleted. It also checks that saving settings keeps the
 * related configuration rows, that envelopes are picked by sheet count, and that working days are
 * counted around weekends and holidays. Each test seeds rows through the base class's Save and
 * Config helpers, then calls a freshly built manager. It checks either what the manager returns or
 * the rows it leaves behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElnoLix.BL.Managers;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using Xunit;

namespace ElnoLix.BL.Tests.Send
{
    /// <summary>Document rule admin and product categories; global settings, envelopes and the working-day calendar.</summary>
    public class AdminTests : SendTest
    {
        [Fact]
        public void RulesAreAddedEditedSearchedAndSoftDeleted()
        {
            var user = Poster();
            // This is the only category saved, so the last assertion expects exactly one name back
            // from GetProductCategories.
            Save(new ProductCategory { Name = "Send" });
            var trigger = Save(new Trigger { Name = "PBID", CreatedDate = DateTime.UtcNow });
            var manager = new DocumentRuleManager();
            // The rule applies to two departments and carries one trigger condition and one
            // action. It is matched against a batch only after the edit below.
            var model = new DocumentRuleModel
            {
                RuleCode = "MONO", OrganizationId = user.OrganizationId, ProductCategoryId = (int)ProductCategoryTypes.Send, ApplyTo = ApplyTo.Departments, LogicalOperator = LogicalOperators.AND,
                RuleDepartments = new List<string> { "Sales", "Legal" }, RuleUsers = new List<DocumentRuleUsersModel>(),
                TriggerConditions = new List<TriggerConditionModel> { new TriggerConditionModel { TriggerId = trigger.Id, OperatorId = (int)OperatorsType.Equals, Text = "PB1" } },
                Actions = new List<RuleActionModel> { new RuleActionModel { RuleTypeId = (int)RuleTypes.SetPrintToBlack } }
            };

            Assert.True(manager.AddRule(model));
            // SearchRules filters by the rule code, and Single fails if the add produced no row or
            // more than one.
            var saved = manager.SearchRules("MONO").Single();
            // The administration's drop-downs: the rule types and the organisations, each with its number as the value.
            AddRuleTypes();
            Assert.Contains(manager.GetRuleTypes(), i => i.Text == nameof(RuleTypes.SetPrintToColour) && i.Value == ((int)RuleTypes.SetPrintToColour).ToString());
            // Given the saved rule's id, the organisation list flags the rule's own organisation
            // as selected.
            Assert.Contains(manager.GetAllOrganizationList(saved.Id), i => i.Value == user.OrganizationId.ToString() && i.Selected);
            // Departments come back in the order they were added.
            Assert.Equal(new[] { "Sales", "Legal" }, saved.RuleDepartments);
            saved.RuleDepartments = new List<string> { "Legal" };
            saved.Actions = new List<RuleActionModel> { new RuleActionModel { RuleTypeId = (int)RuleTypes.SetPrintToColour } };
            manager.UpdateRule(saved);
            // Masking with int.MaxValue clears the sign bit, so the hashed Guid always gives a
            // non-negative submission id; for example, -5 & int.MaxValue is 2147483643.
            var batch = Save(new PostBatch { BatchIdFromClient = Guid.NewGuid(), PostedByUserProfileId = user.Id, SubmittedDate = DateTime.UtcNow, DocumentSubmissionId = Guid.NewGuid().GetHashCode() & int.MaxValue });
            // The poster's department is lowercase while the rule names "Legal", so the single
            // match below shows that department matching ignores case.
            Db.UserProfiles.Find(user.Id).Department = "legal";
            Db.SaveChanges();

            // A second manager loads the batch's rules as stored after UpdateRule, and only the
            // edited action may remain.
            var rule = new DocumentRuleManager().GetDocumentRules(Db.PostBatches.Find(batch.Id)).Single();
            Assert.Equal((int)RuleTypes.SetPrintToColour, rule.Actions.Single().RuleTypeId);
            Assert.Equal("PB1", rule.TriggerConditions.Single().Text);
            // DeleteRule takes the deleting user's name; afterwards SearchRules with no code
            // returns nothing.
            Assert.True(manager.DeleteRule(saved.Id, "admin"));
            Assert.Empty(manager.SearchRules());
            Assert.Equal(new[] { "Send" }, new ProductCategoryManager().GetProductCategories().Select(c => c.Name));
        }

        [Fact]
        public void SavingSettingsKeepsTheBarcodeAndQuantityConfigurations()
        {
            // Both child configurations hang off the settings row, so a save that dropped them
            // would fail the checks below.
            Config(c =>
            {
                c.DocumentIntegrityBarcodeConfig = new BarcodeConfiguration { BarcodeX = 7, CreatedDate = DateTime.UtcNow };
                c.QuantityConfigs = new List<QuantityConfig> { new QuantityConfig { JobID = "BLK_STD", Quantity = 100, CreatedDate = DateTime.UtcNow } };
            });
            // This is the only package, so its 15-day archive length is the shortest one that
            // IsValidPostTrayMaxDaysHeld compares against.
            Save(new Package { Name = "Short", PackageSpec = new PackageSpec { ArchiveLengthDays = 15 }, Permission = new Permission { CreatedDate = DateTime.UtcNow }, CreatedDate = DateTime.UtcNow });
            var manager = new ConfigurationManager();
            var settings = manager.GetConfigSetting();
            settings.VAT = 17.5m;

            manager.Save(settings);
            // Changes only the stored quantity, from 100 to 250.
            new ConfigurationManager().UpdateBatchConfig(Db.QuantityConfigs.Single().Id, 250);

            var stored = Db.Configurations.AsNoTracking().Single();
            Assert.Equal((17.5m, 7f), (stored.VAT, Db.BarcodeConfigurations.Single().BarcodeX));
            Assert.Equal(250, Db.QuantityConfigs.AsNoTracking().Single(q => true).Quantity);
            // A tray holding period equal to the shortest archive length passes and one day more
            // fails; the out value reports that length.
            Assert.True(manager.IsValidPostTrayMaxDaysHeld(15, out var shortest));
            Assert.False(manager.IsValidPostTrayMaxDaysHeld(16, out shortest));
            Assert.Equal(15, shortest);
        }

        [Fact]
        public void TheSmallestEnvelopeThatHoldsTheSheetsIsChosenAndEasyMailersGetTheirOwn()
        {
            foreach (var (name, sheets) in new[] { ("C4", 60), ("C5", 5), ("EM", 1) })
                Save(new Envelope { Name = name, MaxSheets = sheets, CreatedDate = DateTime.UtcNow, AddressConfiguration = new AddressConfiguration { CreatedDate = DateTime.UtcNow } });
            var manager = new ConfigurationManager();

            // With the second argument true, a count of 10 still lands in the 5-sheet C5, so that
            // flag changes how the count is set against MaxSheets.
            Assert.Equal("C5", manager.GetEnvelopeConfiguration(10, true, false).Name);
            // Otherwise 6 exceeds C5's 5 sheets, so the next size up is chosen: C4, which holds
            // 60.
            Assert.Equal("C4", manager.GetEnvelopeConfiguration(6, false, false).Name);
            // The third flag selects EM whatever the count, even though EM holds one sheet.
            Assert.Equal("EM", manager.GetEnvelopeConfiguration(100, false, true).Name);
            // 61 is more than any envelope holds, so no configuration is returned.
            Assert.Null(manager.GetEnvelopeConfiguration(61, false, false));
            Assert.Equal(3, manager.GetEnvelopeConfigurations().Count());
        }

        [Fact]
        public void WorkingDaysSkipWeekendsAndTheConfiguredHolidaysOfEveryYear()
        {
            // Config stores holidays as dates in the year 2000, several repeating the same day;
            // the assertions show they recur every year.
            Config();
            var manager = new BaseManager();
            var holidays = manager.Holidays;
            var christmasEve = new DateTime(2026, 12, 24);

            // The 24th is a Thursday. The start day counts as the first working day, then Friday's
            // holiday and the weekend are skipped, so the second working day is Monday the 28th.
            Assert.Equal(new DateTime(2026, 12, 28), manager.GetNextWorkingDay(holidays, christmasEve, 2));
            // A count of 1 returns the start day itself when it is a working day.
            Assert.Equal(christmasEve, manager.GetNextWorkingDay(holidays, christmasEve, 1));
            // Counting back from Sunday skips Saturday and Friday's holiday and lands on Thursday.
            Assert.Equal(new DateTime(2026, 12, 24), manager.GetPrevWorkingDay(holidays, new DateTime(2026, 12, 27), 1));
            // This date is a Thursday that matches a configured holiday only by month and day, and
            // it is still not a working day.
            Assert.False(manager.IsWorkingDay(holidays, new DateTime(2031, 12, 25)));
            Assert.True(manager.IsWorkingDay(holidays, new DateTime(2026, 12, 29)));
            // The time of day is dropped along with the day of the month.
            Assert.Equal(new DateTime(2026, 12, 1), manager.FirstDayOfMonth(christmasEve.AddHours(5)));
        }
    }
}
