/*
 * Tests invoicing against Xero through its OAuth2 client and the local database. ConnectXero signs
 * in through XeroManager, then uses the stored access token and first connected tenant to give
 * that organisation a VAT rate and a "Standard" branding theme. It records matching local rows.
 * Configure saves a weekly Monday invoice configuration for a sender's organisation, optionally
 * with rules. The tests cover manual invoices and their numbering, default configurations and next
 * invoice dates, failed runs that leave nothing behind, token refresh and logout, and finding an
 * invoice's live or archived items for the older report.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ElnoLix.BL.Managers;
using ElnoLix.BL.Managers.Xero;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using OfficeOpenXml;
using Xero.NetStandard.OAuth2.Api;
using Xero.NetStandard.OAuth2.Client;
using Xero.NetStandard.OAuth2.Config;
using Xero.NetStandard.OAuth2.Model.Accounting;
using Xunit;

namespace ElnoLix.BL.Tests.Billing
{
    public class InvoiceTests : BillingTest
    {
        /// <summary>
        /// Matched by name across the Xero tax rate, the local TaxType row and each configuration's
        /// TaxType.
        /// </summary>
        private const string Vat = "20% (VAT on Income)";

        /// <summary>Connects Xero as its sign-in does and gives the organisation there a VAT rate and a branding theme.</summary>
        private async Task<string> ConnectXero()
        {
            await new XeroManager().GetXeroToken("code", "scope", "state");
            // GetXeroToken stores the token as JSON in the single XeroSettings row.
            var token = Db.XeroSettings.Single().SerializedToken;
            var accessToken = Newtonsoft.Json.Linq.JObject.Parse(token)["AccessToken"].ToString();
            var tenant = (await new XeroClient(new XeroConfiguration { ClientId = Setting("ClientId") }, null).GetConnectionsAsync(null))[0].TenantId.ToString();
            var api = new AccountingApi();
            // Created only when the organisation has no tax rate yet, so repeated runs add no
            // duplicates.
            if (!(await api.GetTaxRatesAsync(accessToken, tenant))._TaxRates.Any())
            {
                await api.CreateTaxRatesAsync(accessToken, tenant, new TaxRates { _TaxRates = { new TaxRate { Name = Vat, TaxType = "OUTPUT2", EffectiveRate = 20 } } });
                await api.CreateBrandingThemesAsync(accessToken, tenant, new BrandingThemes { _BrandingThemes = { new Xero.NetStandard.OAuth2.Model.Accounting.BrandingTheme { Name = "Standard" } } });
            }
            // Local rows named like the Xero ones, so configurations can refer to them.
            Save(new TaxType { Name = Vat, IsActive = true });
            Save(new DL.Entities.BrandingTheme { Name = "Standard", IsActive = true });
            return accessToken;
        }

        private InvoiceConfiguration Configure(UserProfile sender, bool isDefault = false, params InvoiceRule[] rules)
        {
            var configuration = new InvoiceConfiguration
            {
                OrganizationId = sender.OrganizationId, CompanyName = "Acme", DayOfInvoice = DayOfWeek.Monday, Frequency = Frequencies.OneWeek,
                PaymentTerms = PaymentTerms.TwoWeeks, AccountCode = "200", TaxType = Vat, BrandingTheme = "Standard", Email = "billing@acme.test",
                Default = isDefault, Rules = rules.ToList()
            };
            // The configuration's Id is read after this call, so saving it assigns the Id.
            new InvoiceManager().CreateInvoiceConfiguration(configuration);
            return configuration;
        }

        [Fact]
        public async Task ManualInvoiceIsRaisedInXeroRecordedAndItsEncryptedReportMailedWithThePasswordApart()
        {
            await ConnectXero();
            var sender = AddSender();
            var from = DateTime.UtcNow.AddDays(-7);
            AddItem(sender, "TAGGED1", PostStatusTypes.PostMan, i => i.Tag = "north");
            AddItem(sender, "TAGGED2", PostStatusTypes.PostRoom, i => i.Tag = "north");
            AddItem(sender, "OTHERTAG", PostStatusTypes.PostMan, i => i.Tag = "south");
            // PostTray status keeps it off the invoice even with the matching tag.
            AddItem(sender, "TRAY", PostStatusTypes.PostTray, i => i.Tag = "north");
            // Created a day before the window, so it is not billed.
            AddItem(sender, "OLD", PostStatusTypes.PostMan, i => { i.Tag = "north"; i.CreatedDate = from.AddDays(-1); });
            var configuration = Configure(sender, rules: new InvoiceRule { RuleTypeId = InvoiceRuleTypes.Tag, Constraint = "north" });

            var invoiceId = await new GeneralInvoiceManager().ManualCreateInvoice(configuration.Id, from, DateTime.UtcNow);

            var invoice = Db.Invoices.Single(i => i.Id == invoiceId);
            Assert.StartsWith("PW-INV-AUTO", invoice.Number);
            Assert.Equal(2, invoice.NumberOfItems);
            // 2 × 1.20 = 2.40, plus 20% VAT = 2.88.
            Assert.Equal(2.88m, invoice.Amount); // 2 x 1.20 + 20% VAT
            // Fourteen days from today, from the TwoWeeks payment terms.
            Assert.Equal(DateTime.Now.Date.AddDays(14), invoice.DueDate.Date);
            Assert.Equal(new[] { "TAGGED1", "TAGGED2" }, Db.InvoicePostItems.Where(l => l.InvoiceId == invoiceId)
                .Join(Db.PostItems, l => l.PostItemId, p => p.Id, (l, p) => p.UniqueNumberReference).OrderBy(u => u));
            // Each billed item carries the invoice number in InvoiceRef.
            Assert.Equal(new[] { "TAGGED1", "TAGGED2" }, Db.PostItems.Where(p => p.InvoiceRef == invoice.Number).Select(p => p.UniqueNumberReference).OrderBy(u => u));
            Assert.Equal("OUTPUT2", Db.TaxTypes.AsNoTracking().Single().XeroTaxType); // cached for the next invoice

            var mails = Mails();
            Assert.Equal(2, mails.Count);
            var report = Attachment(mails.Single(m => m.Contains("Invoice Report")));
            // Splitting at the first blank line, into at most two parts, separates the mail
            // headers from the body, which is the password.
            var password = mails.Single(m => m.Contains("Report Password")).Split(new[] { "\r\n\r\n" }, 2, StringSplitOptions.None)[1].Trim();
            // Without the password the attachment cannot be opened as a workbook.
            Assert.ThrowsAny<Exception>(() => new ExcelPackage(new MemoryStream(report)).Workbook.Worksheets.Count());
            using (var package = new ExcelPackage(new MemoryStream(report), password))
            {
                var sheet = package.Workbook.Worksheets["Billing Report"];
                Assert.Equal("Contact Name", sheet.Cells[2, 1].Value);
                Assert.Equal(new[] { "TAGGED1", "TAGGED2" }, new[] { sheet.Cells[3, 2].Value, sheet.Cells[4, 2].Value }.Cast<string>().OrderBy(u => u));
                // Row 3 is the first item row under the header in row 2, with the unit price in
                // column 9 and the invoice number in column 14.
                Assert.Equal(1.2, sheet.Cells[3, 9].Value);
                Assert.Equal(invoice.Number, sheet.Cells[3, 14].Value);
            }
            // The report is mailed but not left in the BillingReports folder.
            Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BillingReports", invoice.Number + ".xlsx")));
        }

        [Fact]
        public void EachOrganisationKeepsOneDefaultConfigurationAndTheNextInvoiceDateFallsOnTheInvoiceDay()
        {
            var sender = AddSender();
            var invoices = new InvoiceManager();
            var first = Configure(sender);
            var second = Configure(sender, isDefault: true, new InvoiceRule { RuleTypeId = InvoiceRuleTypes.Tag, Constraint = "a" });
            var other = Configure(AddSender("A2601002"));
            bool IsDefault(InvoiceConfiguration c) => Db.InvoiceConfigurations.AsNoTracking().Single(x => x.Id == c.Id).Default;
            // Making the second configuration default clears it on the first. The other
            // organisation's only configuration is default even though it was created with
            // isDefault false.
            Assert.Equal(new[] { false, true, true }, new[] { first, second, other }.Select(IsDefault));

            // The new list replaces the old rules: one User rule remains.
            second.Rules = new List<InvoiceRule> { new InvoiceRule { RuleTypeId = InvoiceRuleTypes.User, Constraint = "ann lee" } };
            invoices.UpdateInvoiceConfiguration(second);
            Assert.Equal(InvoiceRuleTypes.User, Db.InvoiceConfigurations.AsNoTracking().Include(c => c.Rules).Single(c => c.Id == second.Id).Rules.Single().RuleTypeId);

            new InvoiceManager().DeleteInvoiceConfiguration(second.Id);
            // Deleting the default makes the organisation's remaining configuration default.
            Assert.Equal(new[] { true, true }, new[] { first, other }.Select(IsDefault));
            Assert.Equal(new[] { first.Id }, new InvoiceManager().GetActiveInvoiceConfigurations(sender.OrganizationId).Select(c => c.Id));

            var wednesday = new DateTime(2026, 3, 4, 9, 30, 0);
            // Wednesday to the next Monday is 5 days, and the time of day is kept.
            Assert.Equal(new DateTime(2026, 3, 9, 9, 30, 0), invoices.GetNextInvoiceDate(wednesday, DayOfWeek.Monday, 1));
            // Asking for the day the date already falls on returns the same moment.
            Assert.Equal(wednesday, invoices.GetNextInvoiceDate(wednesday, DayOfWeek.Wednesday, 2));
            // With 0 as the last argument, the result is the next day.
            Assert.Equal(wednesday.AddDays(1), invoices.GetNextInvoiceDate(wednesday, DayOfWeek.Monday, 0));
        }

        [Fact]
        public async Task ASecondInvoiceOfTheDayTakesTheNextNumber()
        {
            await ConnectXero();
            var first = AddSender();
            var second = AddSender("A2601002");
            AddItem(first, "ONE", PostStatusTypes.PostMan);
            AddItem(second, "TWO", PostStatusTypes.PostMan);
            var from = DateTime.UtcNow.AddDays(-1);

            var one = await new GeneralInvoiceManager().ManualCreateInvoice(Configure(first).Id, from, DateTime.UtcNow);
            var two = await new GeneralInvoiceManager().ManualCreateInvoice(Configure(second).Id, from, DateTime.UtcNow);

            // The number's tail from index 19 counts invoices of the day across organisations:
            // "-001", then "-002".
            Assert.Equal(new[] { "-001", "-002" }, new[] { one, two }.Select(id => Db.Invoices.Single(i => i.Id == id).Number.Substring(19)));
        }

        [Fact]
        public async Task NoBillableItemOrAFailureAtXeroLeavesNoInvoiceBehind()
        {
            await ConnectXero();
            var sender = AddSender();
            var configuration = Configure(sender);
            // No billable item in the window, so no invoice and null.
            Assert.Null(await new GeneralInvoiceManager().ManualCreateInvoice(configuration.Id, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow));

            AddItem(sender, "ITEM", PostStatusTypes.PostMan);
            // Known locally only, so Xero refuses the invoice and the call returns null.
            Save(new DL.Entities.BrandingTheme { Name = "Retired", IsActive = true }); // not in Xero
            configuration.BrandingTheme = "Retired";
            new InvoiceManager().UpdateInvoiceConfiguration(configuration);
            Assert.Null(await new GeneralInvoiceManager().ManualCreateInvoice(configuration.Id, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow));

            Assert.Empty(Db.Invoices);
            // After the refused invoice, the item still has no invoice number and no mail was
            // sent.
            Assert.Null(Db.PostItems.AsNoTracking().Single().InvoiceRef);
            Assert.Empty(Mails());
        }

        [Fact]
        public async Task AnExpiredXeroTokenIsRefreshedOnceAndARefusedRefreshAsksForANewSignIn()
        {
            var xero = new XeroManager();
            // With no XeroSettings row, a sign-in is needed.
            await xero.InitializeXeroClient();
            Assert.True(xero.LoginNeeded);

            await ConnectXero();
            var settings = Db.XeroSettings.Single();
            var token = Newtonsoft.Json.Linq.JObject.Parse(settings.SerializedToken);
            // Expired a minute ago, so the next initialisation has to refresh.
            token["ExpiresAtUtc"] = DateTime.UtcNow.AddMinutes(-1);
            settings.SerializedToken = token.ToString();
            Db.SaveChanges();

            xero = new XeroManager();
            await xero.InitializeXeroClient();
            Assert.False(xero.LoginNeeded);
            var refreshed = Db.XeroSettings.AsNoTracking().Single();
            // The refresh stores a new access token.
            Assert.NotEqual(token["AccessToken"].ToString(), Newtonsoft.Json.Linq.JObject.Parse(refreshed.SerializedToken)["AccessToken"].ToString());

            // The old refresh token was used up: the same expired token again is refused.
            xero.XeroLogout();
            // Logging out removes the settings row.
            Assert.Empty(Db.XeroSettings.AsNoTracking());
            // The expired token is stored again with its used refresh token.
            Db.XeroSettings.Add(new XeroSettings { ClientId = Setting("ClientId"), SerializedToken = token.ToString() });
            Db.SaveChanges();
            xero = new XeroManager();
            await xero.InitializeXeroClient();
            Assert.True(xero.LoginNeeded);
            // A refused refresh removes the settings row as well.
            Assert.Empty(Db.XeroSettings.AsNoTracking());
            // Reuses any configuration or makes one. With no client, GenerateInvoice reports the
            // sign-in error rather than calling Xero.
            var result = await xero.GenerateInvoice(Db.InvoiceConfigurations.FirstOrDefault() ?? Configure(AddSender()), new List<PostItem>());
            Assert.Equal("Xero Login needed", result.Error);
        }

        [Fact]
        public void AnInvoicesItemsAreFoundLiveOrArchivedAndListedInTheOlderReport()
        {
            var sender = AddSender();
            var live = AddItem(sender, "LIVE");
            var archived = Save(new ArchivedPostItem
            {
                UniqueNumberReference = "ARCH", StatusId = (int)PostStatusTypes.Posted, CreatedDate = DateTime.UtcNow.AddDays(-200), Cost = 2.5m,
                ArchivedPostBatch = new ArchivedPostBatch { BatchIdFromClient = Guid.NewGuid(), PostedByUserProfileId = sender.Id, IsColour = true, SubmittedDate = DateTime.UtcNow }
            });
            var invoices = new InvoiceManager();
            var invoice = new DL.Entities.Invoice { InvoiceConfigurationId = Configure(sender).Id, OrganizationId = sender.OrganizationId, Number = "INV-7", InvoiceDate = DateTime.UtcNow, DueDate = DateTime.UtcNow };
            invoices.CreateInvoice(invoice);
            // One link points at a live item, the other at an archived one through
            // ArchivedPostItemId.
            invoices.AddInvoicePostItems(new List<InvoicePostItem> { new InvoicePostItem { InvoiceId = invoice.Id, PostItemId = live.Id }, new InvoicePostItem { InvoiceId = invoice.Id, ArchivedPostItemId = archived.Id } });

            var items = invoices.GetPostItemsForInvoiceId(invoice.Id).ToList();
            Assert.Equal(new[] { "ARCH", "LIVE" }, items.Select(p => p.UniqueNumberReference).OrderBy(u => u));
            Assert.Equal(new[] { "ARCH", "LIVE" }, new GeneralInvoiceManager().GetPostItemsForInvoiceId(invoice.Id).Select(p => p.UniqueNumberReference).OrderBy(u => u));
            // Found as today's invoice because its InvoiceDate is now.
            Assert.Equal("INV-7", invoices.GetAllInvoicesForToday().Single().Number);

            // Items are sorted by URN first, so ARCH lands on row 3 and LIVE on row 4.
            var path = new SpreadSheetManager().GenerateOldExcelReport("INV-7", "Acme", items.OrderBy(p => p.UniqueNumberReference).ToList(), "secret");
            using (var package = new ExcelPackage(new FileInfo(path), "secret"))
            {
                var sheet = package.Workbook.Worksheets["Billing Report"];
                Assert.Equal(new object[] { "Acme", "URN", "ARCH", "LIVE" }, new object[] { sheet.Cells[1, 1].Value, sheet.Cells[2, 1].Value, sheet.Cells[3, 1].Value, sheet.Cells[4, 1].Value });
                // The archived batch is colour and its cost of 2.5 is listed.
                Assert.Equal(new object[] { "2nd", "Colour", 2.5 }, new[] { 5, 6, 9 }.Select(c => sheet.Cells[3, c].Value));
                Assert.Equal(new object[] { "1st", "Black", 1.2 }, new[] { 5, 6, 9 }.Select(c => sheet.Cells[4, c].Value));
            }
        }
    }
}
