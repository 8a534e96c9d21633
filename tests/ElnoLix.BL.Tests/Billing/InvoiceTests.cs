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
        private const string Vat = "20% (VAT on Income)";

        /// <summary>Connects Xero as its sign-in does and gives the organisation there a VAT rate and a branding theme.</summary>
        private async Task<string> ConnectXero()
        {
            await new XeroManager().GetXeroToken("code", "scope", "state");
            var token = Db.XeroSettings.Single().SerializedToken;
            var accessToken = Newtonsoft.Json.Linq.JObject.Parse(token)["AccessToken"].ToString();
            var tenant = (await new XeroClient(new XeroConfiguration { ClientId = Setting("ClientId") }, null).GetConnectionsAsync(null))[0].TenantId.ToString();
            var api = new AccountingApi();
            if (!(await api.GetTaxRatesAsync(accessToken, tenant))._TaxRates.Any())
            {
                await api.CreateTaxRatesAsync(accessToken, tenant, new TaxRates { _TaxRates = { new TaxRate { Name = Vat, TaxType = "OUTPUT2", EffectiveRate = 20 } } });
                await api.CreateBrandingThemesAsync(accessToken, tenant, new BrandingThemes { _BrandingThemes = { new Xero.NetStandard.OAuth2.Model.Accounting.BrandingTheme { Name = "Standard" } } });
            }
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
            AddItem(sender, "TRAY", PostStatusTypes.PostTray, i => i.Tag = "north");
            AddItem(sender, "OLD", PostStatusTypes.PostMan, i => { i.Tag = "north"; i.CreatedDate = from.AddDays(-1); });
            var configuration = Configure(sender, rules: new InvoiceRule { RuleTypeId = InvoiceRuleTypes.Tag, Constraint = "north" });

            var invoiceId = await new GeneralInvoiceManager().ManualCreateInvoice(configuration.Id, from, DateTime.UtcNow);

            var invoice = Db.Invoices.Single(i => i.Id == invoiceId);
            Assert.StartsWith("PW-INV-AUTO", invoice.Number);
            Assert.Equal(2, invoice.NumberOfItems);
            Assert.Equal(2.88m, invoice.Amount); // 2 x 1.20 + 20% VAT
            Assert.Equal(DateTime.Now.Date.AddDays(14), invoice.DueDate.Date);
            Assert.Equal(new[] { "TAGGED1", "TAGGED2" }, Db.InvoicePostItems.Where(l => l.InvoiceId == invoiceId)
                .Join(Db.PostItems, l => l.PostItemId, p => p.Id, (l, p) => p.UniqueNumberReference).OrderBy(u => u));
            Assert.Equal(new[] { "TAGGED1", "TAGGED2" }, Db.PostItems.Where(p => p.InvoiceRef == invoice.Number).Select(p => p.UniqueNumberReference).OrderBy(u => u));
            Assert.Equal("OUTPUT2", Db.TaxTypes.AsNoTracking().Single().XeroTaxType); // cached for the next invoice

            var mails = Mails();
            Assert.Equal(2, mails.Count);
            var report = Attachment(mails.Single(m => m.Contains("Invoice Report")));
            var password = mails.Single(m => m.Contains("Report Password")).Split(new[] { "\r\n\r\n" }, 2, StringSplitOptions.None)[1].Trim();
            Assert.ThrowsAny<Exception>(() => new ExcelPackage(new MemoryStream(report)).Workbook.Worksheets.Count());
            using (var package = new ExcelPackage(new MemoryStream(report), password))
            {
                var sheet = package.Workbook.Worksheets["Billing Report"];
                Assert.Equal("Contact Name", sheet.Cells[2, 1].Value);
                Assert.Equal(new[] { "TAGGED1", "TAGGED2" }, new[] { sheet.Cells[3, 2].Value, sheet.Cells[4, 2].Value }.Cast<string>().OrderBy(u => u));
                Assert.Equal(1.2, sheet.Cells[3, 9].Value);
                Assert.Equal(invoice.Number, sheet.Cells[3, 14].Value);
            }
            Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BillingReports", invoice.Number + ".xlsx")));
        }
    }
}
