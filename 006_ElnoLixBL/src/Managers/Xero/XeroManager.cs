/*
 * Creates sales invoices in Xero from lists of post items, and keeps the OAuth2 token in the
 * XeroSettings table between runs. GetLoginLink and GetXeroToken obtain and store a token.
 * InitializeXeroClient reloads it, refreshes it when it has expired, picks the first connected
 * tenant and records that tenant's organisation name. GenerateInvoice initialises on first use,
 * then resolves payment terms, branding theme, tax type, line items and contact before posting the
 * invoice. The client, token, tenant and api fields are shared, so the helpers depend on a
 * successful initialisation.
 */
using Newtonsoft.Json;
using ElnoLix.BL.Extensions;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers.Xero.Private;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities;
using ElnoLix.Utilities.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xero.NetStandard.OAuth2.Api;
using Xero.NetStandard.OAuth2.Client;
using Xero.NetStandard.OAuth2.Config;
using Xero.NetStandard.OAuth2.Model.Accounting;
using Xero.NetStandard.OAuth2.Models;
using Xero.NetStandard.OAuth2.Token;
using Invoice = Xero.NetStandard.OAuth2.Model.Accounting.Invoice;
using BrandingTheme = Xero.NetStandard.OAuth2.Model.Accounting.BrandingTheme;

namespace ElnoLix.BL.Managers.Xero
{
    public class XeroManager : BaseManager
    {
        private NLogLogger nLogLogger;
        /// <summary>
        /// Built once when the type is first used, so configuration changes made after that are not
        /// seen until the process restarts.
        /// </summary>
        private static readonly XeroConfiguration xeroConfig = new XeroConfiguration

        {
            ClientId = Settings.ClientId,
            ClientSecret = Settings.ClientSecret,
            CallbackUri = Settings.CallbackUri,
            Scope = Settings.Scope
        };

        /// <summary>
        /// Parsed once in the constructor from the InvoiceStatus app setting, and applied to every
        /// invoice this instance creates.
        /// </summary>
        private readonly Invoice.StatusEnum invoiceStatus;
        private IXeroClient xeroClient;
        private IXeroToken xeroToken;
        /// <summary>
        /// The first tenant returned by GetConnectionsAsync, whose TenantId goes with every
        /// accounting API call.
        /// </summary>
        private Tenant currentTenant;
        public string CurrentTenantName;
        private AccountingApi api;
        private InvoiceManager invoiceManager;
        /// <summary>
        /// Stays true until InitializeXeroClient gets through token loading, the optional refresh
        /// and tenant lookup; callers read it to decide whether the user must log in again.
        /// </summary>
        public bool LoginNeeded = true;
        /// <summary>
        /// Set only at the end of a successful InitializeXeroClient; GenerateInvoice checks it so
        /// initialisation runs once per instance.
        /// </summary>
        private bool isXeroInitialized = false;

        public XeroManager()
        {
            nLogLogger = new NLogLogger(GetType().Name);
            // Adds TLS 1.2 to the process-wide protocol flags with a bitwise OR, leaving any
            // protocols already enabled in place.
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
            // The setting is upper-cased before Enum.Parse, so a value such as "draft" maps to
            // DRAFT; a missing setting or an unknown name throws here and stops construction.
            invoiceStatus = (Invoice.StatusEnum)Enum.Parse(typeof(Invoice.StatusEnum), System.Configuration.ConfigurationManager.AppSettings["InvoiceStatus"].ToUpper());
            invoiceManager = new InvoiceManager();
        }

        /// <summary>
        /// Exchanges the authorisation code for a token, keeps only that token as the stored row
        /// for this ClientId, then runs full initialisation so tenant and organisation are ready.
        /// </summary>
        public async Task GetXeroToken(string code, string scope, string session_state)
        {
            xeroClient = new XeroClient(xeroConfig, new HttpClientFactory());

            xeroToken = await xeroClient.RequestXeroTokenAsync(code);

            // ToList materialises the rows before the loop, because each DeleteXeroSettings call
            // saves changes while the loop runs.
            foreach (var existing in DbContext.XeroSettings.Where(xs => xs.ClientId == xeroConfig.ClientId).ToList())
            {
                DeleteXeroSettings(existing);
            }

            SaveXeroSettings(xeroToken);

            await InitializeXeroClient();
        }

        /// <summary>
        /// Must succeed before the accounting helpers run, since they read xeroToken, currentTenant
        /// and api. Each early return leaves LoginNeeded true and isXeroInitialized unchanged.
        /// </summary>
        public async Task InitializeXeroClient()
        {
            xeroClient = new XeroClient(xeroConfig, new HttpClientFactory());

            XeroSettings xeroSettings = DbContext.XeroSettings.FirstOrDefault(xs => xs.ClientId == xeroConfig.ClientId);
            if (xeroSettings == null)
            {
                LoginNeeded = true;
                return;
            }

            xeroToken = JsonConvert.DeserializeObject<XeroOAuth2Token>(xeroSettings.SerializedToken);

            // A refreshed token replaces the stored row, so later runs start from the new refresh
            // token.
            if (xeroToken.ExpiresAtUtc < DateTime.UtcNow)
            {
                try
                {
                    xeroToken = await xeroClient.RefreshAccessTokenAsync(xeroToken);
                }
                catch (Exception e)
                {
                    nLogLogger.LogError("Error refreshing Xero token", e);

                    // The stored row is removed when refresh fails, so the next attempt reports
                    // that login is needed instead of retrying the same token.
                    DeleteXeroSettings(xeroSettings);

                    LoginNeeded = true;
                    return;
                }

                DeleteXeroSettings(xeroSettings);
                SaveXeroSettings(xeroToken);

            }

            var tenants = await xeroClient.GetConnectionsAsync(xeroToken);
            if (tenants.Count() == 0)
            {
                LoginNeeded = true;
                return;
            }

            // With several connected organisations, only the first returned is used for all
            // invoices.
            currentTenant = tenants[0];

            api = new AccountingApi();
            var organisations = await api.GetOrganisationsAsync(xeroToken.AccessToken.ToString(), currentTenant.TenantId.ToString());
            var organisation = organisations._Organisations[0];
            var organisationName = organisation.Name;
            CurrentTenantName = organisationName;
            LoginNeeded = false;
            isXeroInitialized = true;
        }

        public void TestXeroManager()
        {
        }

        /// <summary>
        /// Relies on api, xeroToken and currentTenant from a prior successful InitializeXeroClient;
        /// the fetched JSON is not returned.
        /// </summary>
        public async Task TestOauth()
        {
            BrandingThemes bt = await api.GetBrandingThemesAsync(xeroToken.AccessToken.ToString(), currentTenant.TenantId.ToString());
            string jbt = bt.ToJson();
        }

        /// <summary>
        /// Builds the Xero authorisation URL from the configured client id, callback and scope; the
        /// code that comes back from this login is what GetXeroToken expects.
        /// </summary>
        public string GetLoginLink()
        {
            xeroClient = new XeroClient(xeroConfig, new HttpClientFactory());
            return xeroClient.BuildLoginUri();
        }

        /// <summary>
        /// When fromDate is not given, it comes from GetStartDateOfInvoice; either way it is moved
        /// back to the earliest item's date if that is earlier. items must not be empty, because
        /// First throws on an empty list.
        /// </summary>
        public async Task<XeroInvoiceResultModel> GenerateInvoice(InvoiceConfiguration config, List<PostItem> items, DateTime? fromDate = null, DateTime? toDate = null)
        {
            XeroInvoiceResultModel invoiceResult = new XeroInvoiceResultModel();

            if (!isXeroInitialized)
            {
                await InitializeXeroClient();
                if (LoginNeeded == true)
                {
                    invoiceResult.Success = false;
                    invoiceResult.Error = "Xero Login needed";
                    return invoiceResult;
                }
            }

            int termDays = GetTermDays(config.PaymentTerms);

            Guid? brandingThemeId = await GetBrandingThemeId(config.BrandingTheme);

            string taxType = await GetTaxtType(config.TaxType);

            List<LineItem> lineItems = GetLineItems(items, config.AccountCode, taxType);

            Contact invoiceContact = await GetContact(config.Organization);

            // Example: with a weekly Frequency of 2, fromDate starts 14 days before
            // NextInvoiceDate; an item created 20 days before moves it back to that item's date.
            var earliestItem = items.OrderBy(it => it.CreatedDate).First();
            fromDate = fromDate ?? GetStartDateOfInvoice(config);
            fromDate = (earliestItem.CreatedDate < fromDate) ? earliestItem.CreatedDate : fromDate;
            toDate = toDate ?? config.NextInvoiceDate;

            // The counter counts invoices already recorded for today plus one, so the third
            // invoice of the day gets suffix -003; the number is the prefix, today as yyyyMMdd, a
            // hyphen and the counter padded to three digits.
            int invoiceCounter = invoiceManager.GetAllInvoicesForToday().Count() + 1;
            string invoiceNumber = string.Format("{0}{1:yyyyMMdd}-{2:D3}", "PW-INV-AUTO", DateTime.Now, invoiceCounter);
            string reference = $"Elnolix: {fromDate:dd/MM/yyyy} to {toDate:dd/MM/yyyy}";

            nLogLogger.LogInfo("Creating invoice " + invoiceNumber + " with reference: " + reference);

            Invoice invoice = new Invoice
            {
                Contact = invoiceContact,
                InvoiceNumber = invoiceNumber,
                Reference = reference,
                Type = Invoice.TypeEnum.ACCREC,
                Status = invoiceStatus,
                BrandingThemeID = (Guid)brandingThemeId,
                Date = DateTime.Now,
                DueDate = DateTime.Now.AddDays(termDays).Date,
                LineAmountTypes = LineAmountTypes.Exclusive,
                LineItems = lineItems
            };


            Invoice xeroInvoice = await CreateInvoice(invoice);

            invoiceResult.AccountNumber = config.Organization.AccountNumber;
            invoiceResult.BrandingTheme = config.BrandingTheme;
            invoiceResult.ContactName = invoiceContact.Name;
            invoiceResult.InvoiceNumber = xeroInvoice.InvoiceNumber;
            invoiceResult.TaxType = config.TaxType;
            invoiceResult.InvoiceDate = xeroInvoice.Date.Value;
            invoiceResult.DueDate = xeroInvoice.DueDate.Value;
            // AmountDue comes from Xero's response, so it reflects the totals and tax Xero
            // computed.
            invoiceResult.Amount = Convert.ToDecimal(xeroInvoice.AmountDue);
            invoiceResult.Success = true;

            return invoiceResult;
        }

        /// <summary>
        /// Produces one line item per distinct combination of destination, batch print options,
        /// page count, tags, cost and fee; Quantity is the number of items sharing that
        /// combination.
        /// </summary>
        private List<LineItem> GetLineItems(List<PostItem> items, string accountCode, string taxType)
        {
            var result = new List<LineItem>();

            var groupedItems = from item in items
                               group item by
                               new
                               {
                                   // Null, Unknown and MailLabel destinations are merged into
                                   // MailLabel, so they share one line.
                                   DestinationCode = (item.DestinationCode == null || item.DestinationCode == DestinationCode.Unknown || item.DestinationCode == DestinationCode.MailLabel) ? DestinationCode.MailLabel : item.DestinationCode,
                                   item.PostBatch.IsFirstClass,
                                   item.PostBatch.IsColour,
                                   item.PostBatch.IsSimplex,
                                   item.PageCount,
                                   item.IsFastTracked,
                                   item.OfflineInsertTag,
                                   item.BreTag,
                                   item.HasDRE,
                                   IsExtraItem = (((!item.PostBatch.IsSimplex) ? item.PageCount / 2 + item.PageCount % 2 : item.PageCount) > 60),
                                   item.Cost,
                                   item.FailDocumentFee
                               };

            foreach (var group in groupedItems)
            {
                if (group.Any())
                {
                    var item = group.First();

                    result.Add(new LineItem
                    {
                        Description = item.InvoicePostDescription() + " " + item.InvoicePrintDescription(),
                        Quantity = group.Count(),
                        UnitAmount = (item.Cost != 0) ? float.Parse(item.Cost.ToString("#.##")) : 0f,
                        AccountCode = accountCode,
                        TaxType = taxType
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Sends the single invoice as a batch of one and returns Xero's copy, which carries the
        /// server-assigned amounts. Exceptions are logged with the invoice number and rethrown.
        /// </summary>
        private async Task<Invoice> CreateInvoice(Invoice invoice)
        {
            api = new AccountingApi();
            Invoices returnInvoices;
            try
            {
                returnInvoices = await api.CreateInvoicesAsync(xeroToken.AccessToken.ToString(), currentTenant.TenantId.ToString(), new Invoices { _Invoices = new List<Invoice> { invoice } });

            }
            catch (Exception e)
            {
                nLogLogger.LogError("Error while creating invoice on Xero - " + invoice.InvoiceNumber, e);
                throw e;
            }

            if (returnInvoices._Invoices.Any())
            {
                return returnInvoices._Invoices.FirstOrDefault();
            }

            nLogLogger.LogError("Error while creating invoice on Xero - " + invoice.InvoiceNumber);
            // An empty Invoice comes back when Xero returns none, and GenerateInvoice then reads
            // its null Date.Value.
            return new Invoice();
        }

        /// <summary>
        /// Searches Xero contacts by account number with a where filter. When none is found, the
        /// unsaved contact built from the organisation's name and account number goes out with the
        /// invoice instead.
        /// </summary>
        private async Task<Contact> GetContact(Organization organization)

        {
            Contact xeroContact = new Contact
            {
                Name = organization.Name,
                AccountNumber = organization.AccountNumber
            };

            var xeroContacts = await api.GetContactsAsync(xeroToken.AccessToken.ToString(), currentTenant.TenantId.ToString(), null, "AccountNumber==\"" + organization.AccountNumber + "\"");
            if (xeroContacts._Contacts.Any())
            {
                // The exact comparison repeats the server-side filter on the returned list.
                xeroContact = xeroContacts._Contacts.FirstOrDefault(x => x.AccountNumber == organization.AccountNumber);
            }

            return xeroContact;
        }

        /// <summary>
        /// Maps a local active tax type name to Xero's tax type code. The code is fetched from Xero
        /// only when the local row has none, then saved on that row for later calls.
        /// </summary>
        private async Task<string> GetTaxtType(string taxType)
        { 
            var tax = DbContext.TaxTypes.FirstOrDefault(t => t.Name == taxType && t.IsActive);
            var id = tax.XeroTaxType;

            if (string.IsNullOrEmpty(id))
            {
                api = new AccountingApi();
                var xeroTaxTypes = await api.GetTaxRatesAsync(xeroToken.AccessToken.ToString(), currentTenant.TenantId.ToString());
                TaxRate xeroTaxType;
                if (xeroTaxTypes._TaxRates.Any())
                {
                    // Xero rates are matched by display Name against the local name, not by code.
                    xeroTaxType = xeroTaxTypes._TaxRates.FirstOrDefault(x => x.Name == taxType);
                }
                else
                {
                    nLogLogger.LogError("No such Tax Type on Xero - " + id);
                    throw new Exception("No such Tax Type on Xero - " + id);
                }

                tax.XeroTaxType = xeroTaxType.TaxType;
                DbContext.SaveChanges();
                return xeroTaxType.TaxType;
            }

            return id;
        }
        
        /// <summary>
        /// Same lookup-and-cache pattern as the tax type: the branding theme ID is fetched by name
        /// from Xero once and stored as a string on the local row.
        /// </summary>
        private async Task<Guid?> GetBrandingThemeId(string brandingTheme)
        {
            var theme = DbContext.BrandingThemes.FirstOrDefault(b => b.Name == brandingTheme && b.IsActive);
            var id = theme.XeroID;

            if (string.IsNullOrEmpty(id))
            {
                var themes = await api.GetBrandingThemesAsync(xeroToken.AccessToken.ToString(), currentTenant.TenantId.ToString());
                BrandingTheme xeroTheme = themes._BrandingThemes.FirstOrDefault(x => x.Name == brandingTheme);
                theme.XeroID = xeroTheme.BrandingThemeID.ToString();
                DbContext.SaveChanges();
                return xeroTheme.BrandingThemeID;
            }

            // The cached string is parsed back into a Guid; a malformed value makes this
            // constructor throw.
            return new Guid(id);
        }

        private int GetTermDays(PaymentTerms paymentTerms)
        {
            // Monthly is fixed at 30 days; any other value counts as weeks, e.g. an enum value of
            // 2 gives 14 days.
            return paymentTerms == PaymentTerms.Monthly ? 30 : (int)paymentTerms * 7;
        }

        /// <summary>
        /// Stores the whole token as JSON under the configured ClientId, which is the key
        /// InitializeXeroClient and XeroLogout search by.
        /// </summary>
        private void SaveXeroSettings(IXeroToken token)
        {
            DbContext.XeroSettings.Add(new XeroSettings { ClientId = xeroConfig.ClientId, SerializedToken = JsonConvert.SerializeObject(token) });
            DbContext.SaveChanges();
        }

        /// <summary>
        /// Saves right away, so every delete is committed before the next step runs.
        /// </summary>
        private void DeleteXeroSettings(XeroSettings xeroSettings)
        {
            DbContext.XeroSettings.Remove(xeroSettings);
            DbContext.SaveChanges();
        }

        /// <summary>
        /// Removes only the first stored row for this ClientId; nothing is called on Xero.
        /// </summary>
        public void XeroLogout()
        {
            var x = DbContext.XeroSettings.FirstOrDefault(xs => xs.ClientId == xeroConfig.ClientId);
            if (x != null)
            {
                DeleteXeroSettings(x);
            }
        }

        /// <summary>
        /// Steps back Frequency weeks from NextInvoiceDate; when Frequency's numeric value is 0 or
        /// less, it steps back one day instead. Example: Frequency 4 gives 28 days earlier.
        /// </summary>
        private DateTime GetStartDateOfInvoice(InvoiceConfiguration config)
        {
            int diff = -1;
            if ((int)config.Frequency > 0) 
            { 
                diff = -((int)config.Frequency * 7);
            }

            return config.NextInvoiceDate.AddDays(diff);
        }
    }
}
