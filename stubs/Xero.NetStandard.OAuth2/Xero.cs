// Stands in for Xero.NetStandard.OAuth2 (the client of the Xero accounting service, which can't be had here): sign-in
// hands out tokens and connects one organisation (tenant) per app; the accounting API keeps the contacts, tax rates,
// branding themes and invoices it is given for each tenant, numbers new invoices and works out what they come to.
// All of it is kept in a JSON file that every process on the machine reads: the appSetting "XeroStandInState" names it
// (default xero-state.json beside the program), so a sign-in saved by one process serves the others.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xero.NetStandard.OAuth2.Config;
using Xero.NetStandard.OAuth2.Model.Accounting;
using Xero.NetStandard.OAuth2.Models;
using Xero.NetStandard.OAuth2.Token;

namespace Xero.NetStandard.OAuth2
{
    /// <summary>
    /// Every client and accounting call goes through State.Use, which, under a lock that covers one
    /// process, reads the whole JSON state, runs its work and writes the state back. The client
    /// fakes the OAuth flow: the first sign-in of a ClientId makes its one tenant, each token lives
    /// 30 minutes, and a refresh token is removed from the kept set when used, so it works once.
    /// AccountingApi.With makes a tenant's ledger on first use. Unlike the real service, no HTTP
    /// call is made and any non-empty access token is accepted, for any tenant id.
    /// </summary>
    internal class Ledger
    {
        public List<Contact> Contacts = new List<Contact>();
        public List<TaxRate> TaxRates = new List<TaxRate>();
        public List<BrandingTheme> BrandingThemes = new List<BrandingTheme>();
        public List<Invoice> Invoices = new List<Invoice>();
    }

    /// <summary>The connected organisations by app, the refresh tokens not yet used and the ledgers by tenant.</summary>
    internal class State
    {
        public Dictionary<string, List<Tenant>> Connections = new Dictionary<string, List<Tenant>>();
        public HashSet<string> RefreshTokens = new HashSet<string>();
        public Dictionary<string, Ledger> Ledgers = new Dictionary<string, Ledger>();

        private static readonly object Gate = new object();

        /// <summary>Reads the state file, lets the work change the state and writes it back.</summary>
        public static T Use<T>(Func<State, T> work)
        {
            var path = ConfigurationManager.AppSettings["XeroStandInState"] ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xero-state.json");
            lock (Gate)
            {
                var state = File.Exists(path) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(path)) : new State();
                var result = work(state);
                File.WriteAllText(path, JsonConvert.SerializeObject(state, Formatting.Indented));
                return result;
            }
        }
    }
}

namespace Xero.NetStandard.OAuth2.Config
{
    public class XeroConfiguration
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public Uri CallbackUri { get; set; }
        public string Scope { get; set; }
        public string State { get; set; }
        /// <summary>Where BuildLoginUri sends the user; on this machine.</summary>
        public string XeroIdentityBaseUri { get; set; } = "http://127.0.0.1/identity";
    }
}

namespace Xero.NetStandard.OAuth2.Token
{
    public interface IXeroToken
    {
        string AccessToken { get; set; }
        string RefreshToken { get; set; }
        string IdToken { get; set; }
        DateTime ExpiresAtUtc { get; set; }
    }

    public class XeroOAuth2Token : IXeroToken
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string IdToken { get; set; }
        public DateTime ExpiresAtUtc { get; set; }
    }
}

namespace Xero.NetStandard.OAuth2.Models
{
    public class Tenant
    {
        public Guid TenantId { get; set; }
        public string TenantType { get; set; }
        public string TenantName { get; set; }
    }
}

namespace Xero.NetStandard.OAuth2.Client
{
    public interface IXeroClient
    {
        string BuildLoginUri();
        Task<IXeroToken> RequestXeroTokenAsync(string code);
        Task<IXeroToken> RefreshAccessTokenAsync(IXeroToken xeroToken);
        Task<IXeroToken> GetCurrentValidTokenAsync(IXeroToken xeroToken);
        Task<List<Tenant>> GetConnectionsAsync(IXeroToken xeroToken);
    }

    public class XeroClient : IXeroClient
    {
        private readonly XeroConfiguration configuration;

        /// <summary>
        /// The factory is ignored here, unlike the real client, which sends its requests through
        /// the HttpClients it makes.
        /// </summary>
        public XeroClient(XeroConfiguration configuration, IHttpClientFactory httpClientFactory)
        {
            this.configuration = configuration;
        }

        public string BuildLoginUri() =>
            $"{configuration.XeroIdentityBaseUri}/connect/authorize?response_type=code&client_id={Uri.EscapeDataString(configuration.ClientId ?? "")}" +
            $"&redirect_uri={Uri.EscapeDataString(configuration.CallbackUri?.ToString() ?? "")}&scope={Uri.EscapeDataString(configuration.Scope ?? "")}" +
            $"&state={Uri.EscapeDataString(configuration.State ?? "")}";

        /// <summary>Signing in connects the app to one organisation the first time.</summary>
        public Task<IXeroToken> RequestXeroTokenAsync(string code)
        {
            if (string.IsNullOrEmpty(code))
                throw new ArgumentException("An authorisation code is needed.", nameof(code));
            return Task.FromResult(State.Use(state =>
            {
                if (!state.Connections.ContainsKey(configuration.ClientId ?? ""))
                {
                    var id = Guid.NewGuid();
                    state.Connections[configuration.ClientId ?? ""] = new List<Tenant>
                    {
                        new Tenant { TenantId = id, TenantType = "ORGANISATION", TenantName = "Organisation " + id.ToString("N").Substring(0, 8) }
                    };
                }
                return NewToken(state);
            }));
        }

        public Task<IXeroToken> RefreshAccessTokenAsync(IXeroToken xeroToken)
        {
            return Task.FromResult(State.Use(state =>
            {
                if (xeroToken?.RefreshToken == null || !state.RefreshTokens.Remove(xeroToken.RefreshToken))
                    throw new InvalidOperationException("invalid_grant: the refresh token is not known.");
                return NewToken(state);
            }));
        }

        public async Task<IXeroToken> GetCurrentValidTokenAsync(IXeroToken xeroToken) =>
            xeroToken.ExpiresAtUtc > DateTime.UtcNow ? xeroToken : await RefreshAccessTokenAsync(xeroToken);

        public Task<List<Tenant>> GetConnectionsAsync(IXeroToken xeroToken)
        {
            return Task.FromResult(State.Use(state =>
                state.Connections.TryGetValue(configuration.ClientId ?? "", out var tenants) ? tenants : new List<Tenant>()));
        }

        private static IXeroToken NewToken(State state)
        {
            var token = new XeroOAuth2Token
            {
                AccessToken = Guid.NewGuid().ToString("N"),
                RefreshToken = Guid.NewGuid().ToString("N"),
                ExpiresAtUtc = DateTime.UtcNow.AddMinutes(30)
            };
            state.RefreshTokens.Add(token.RefreshToken);
            return token;
        }
    }
}

namespace Xero.NetStandard.OAuth2.Api
{
    public class AccountingApi
    {
        private static T With<T>(string accessToken, string tenantId, Func<Ledger, T> work)
        {
            if (string.IsNullOrEmpty(accessToken))
                throw new UnauthorizedAccessException("An access token is needed.");
            return State.Use(state =>
            {
                if (!state.Ledgers.TryGetValue(tenantId, out var ledger))
                    state.Ledgers[tenantId] = ledger = new Ledger();
                return work(ledger);
            });
        }

        /// <summary>
        /// Unlike the real service, the organisation is built from the tenant id alone: its name is
        /// "Organisation " plus the id's first 8 hex digits, the name sign-in gave the tenant, and
        /// Guid.Parse throws on an id that is not a Guid.
        /// </summary>
        public Task<Organisations> GetOrganisationsAsync(string accessToken, string xeroTenantId) =>
            Task.FromResult(With(accessToken, xeroTenantId, l => new Organisations
            {
                _Organisations = new List<Organisation> { new Organisation { OrganisationID = Guid.Parse(xeroTenantId), Name = "Organisation " + Guid.Parse(xeroTenantId).ToString("N").Substring(0, 8) } }
            }));

        public Task<Contacts> CreateContactsAsync(string accessToken, string xeroTenantId, Contacts contacts) =>
            Task.FromResult(With(accessToken, xeroTenantId, l =>
            {
                foreach (var c in contacts._Contacts)
                    c.ContactID = c.ContactID ?? Guid.NewGuid();
                l.Contacts.AddRange(contacts._Contacts);
                return contacts;
            }));

        /// <summary>Only the AccountNumber=="..." and Name=="..." filters are understood; other text matches all.</summary>
        public Task<Contacts> GetContactsAsync(string accessToken, string xeroTenantId, DateTime? ifModifiedSince = null, string where = null) =>
            Task.FromResult(With(accessToken, xeroTenantId, l =>
            {
                // Unlike the real API, ifModifiedSince is ignored, so contacts come back whatever
                // their change time.
                var match = where == null ? null : System.Text.RegularExpressions.Regex.Match(where, "^\\s*(AccountNumber|Name)\\s*==\\s*\"(.*)\"\\s*$");
                var found = l.Contacts.Where(c => match == null || !match.Success
                    || (match.Groups[1].Value == "Name" ? c.Name : c.AccountNumber) == match.Groups[2].Value);
                return new Contacts { _Contacts = found.ToList() };
            }));

        public Task<TaxRates> CreateTaxRatesAsync(string accessToken, string xeroTenantId, TaxRates taxRates) =>
            Task.FromResult(With(accessToken, xeroTenantId, l => { l.TaxRates.AddRange(taxRates._TaxRates); return taxRates; }));

        public Task<TaxRates> GetTaxRatesAsync(string accessToken, string xeroTenantId) =>
            Task.FromResult(With(accessToken, xeroTenantId, l => new TaxRates { _TaxRates = l.TaxRates.ToList() }));

        /// <summary>Branding themes are set up in the organisation itself; this is how the stand-in is given them.</summary>
        public Task<BrandingThemes> CreateBrandingThemesAsync(string accessToken, string xeroTenantId, BrandingThemes brandingThemes) =>
            Task.FromResult(With(accessToken, xeroTenantId, l =>
            {
                foreach (var t in brandingThemes._BrandingThemes)
                    t.BrandingThemeID = t.BrandingThemeID ?? Guid.NewGuid();
                l.BrandingThemes.AddRange(brandingThemes._BrandingThemes);
                return brandingThemes;
            }));

        public Task<BrandingThemes> GetBrandingThemesAsync(string accessToken, string xeroTenantId) =>
            Task.FromResult(With(accessToken, xeroTenantId, l => new BrandingThemes { _BrandingThemes = l.BrandingThemes.ToList() }));

        /// <summary>
        /// Keeps each invoice with a new id and, where it has none, the next number (INV-0001, ...); works out the
        /// totals from the lines and the kept tax rates.
        /// </summary>
        public Task<Invoices> CreateInvoicesAsync(string accessToken, string xeroTenantId, Invoices invoices) =>
            Task.FromResult(With(accessToken, xeroTenantId, l =>
            {
                foreach (var invoice in invoices._Invoices)
                {
                    invoice.InvoiceID = Guid.NewGuid();
                    if (string.IsNullOrEmpty(invoice.InvoiceNumber))
                        invoice.InvoiceNumber = $"INV-{l.Invoices.Count + 1:D4}";
                    decimal subTotal = 0, tax = 0;
                    foreach (var line in invoice.LineItems ?? new List<LineItem>())
                    {
                        decimal amount = Math.Round((decimal)(line.Quantity ?? 0) * (decimal)(line.UnitAmount ?? 0), 2);
                        decimal rate = (l.TaxRates.FirstOrDefault(t => t.TaxType == line.TaxType)?.EffectiveRate ?? 0) / 100;
                        decimal lineTax = invoice.LineAmountTypes == LineAmountTypes.Inclusive ? amount - amount / (1 + rate)
                            : invoice.LineAmountTypes == LineAmountTypes.NoTax ? 0 : amount * rate;
                        if (invoice.LineAmountTypes == LineAmountTypes.Inclusive) amount -= lineTax;
                        line.LineAmount = (double)amount;
                        line.TaxAmount = (double)Math.Round(lineTax, 2);
                        subTotal += amount;
                        tax += Math.Round(lineTax, 2);
                    }
                    invoice.SubTotal = subTotal;
                    invoice.TotalTax = tax;
                    invoice.Total = subTotal + tax;
                    invoice.AmountDue = invoice.Total;
                    l.Invoices.Add(invoice);
                }
                return new Invoices { _Invoices = invoices._Invoices.ToList() };
            }));

        public Task<Invoices> GetInvoicesAsync(string accessToken, string xeroTenantId) =>
            Task.FromResult(With(accessToken, xeroTenantId, l => new Invoices { _Invoices = l.Invoices.ToList() }));
    }
}

namespace Xero.NetStandard.OAuth2.Model.Accounting
{
    public enum LineAmountTypes { Exclusive, Inclusive, NoTax }

    public class Organisation
    {
        public Guid? OrganisationID { get; set; }
        public string Name { get; set; }
    }

    public class Organisations
    {
        public List<Organisation> _Organisations { get; set; } = new List<Organisation>();
    }

    public class Contact
    {
        public Guid? ContactID { get; set; }
        public string Name { get; set; }
        public string AccountNumber { get; set; }
    }

    public class Contacts
    {
        public List<Contact> _Contacts { get; set; } = new List<Contact>();
    }

    public class TaxRate
    {
        public string Name { get; set; }
        public string TaxType { get; set; }
        /// <summary>Per cent, e.g. 20.</summary>
        public decimal? EffectiveRate { get; set; }
    }

    public class TaxRates
    {
        public List<TaxRate> _TaxRates { get; set; } = new List<TaxRate>();
    }

    public class BrandingTheme
    {
        public Guid? BrandingThemeID { get; set; }
        public string Name { get; set; }
    }

    public class BrandingThemes
    {
        public List<BrandingTheme> _BrandingThemes { get; set; } = new List<BrandingTheme>();

        public string ToJson() => JsonConvert.SerializeObject(this, Formatting.Indented);
    }

    public class LineItem
    {
        public string Description { get; set; }
        public double? Quantity { get; set; }
        public double? UnitAmount { get; set; }
        public string AccountCode { get; set; }
        public string TaxType { get; set; }
        public double? TaxAmount { get; set; }
        public double? LineAmount { get; set; }
    }

    public class Invoice
    {
        public enum TypeEnum { ACCPAY, ACCREC }

        public enum StatusEnum { DRAFT, SUBMITTED, DELETED, AUTHORISED, PAID, VOIDED }

        public Guid? InvoiceID { get; set; }
        public TypeEnum Type { get; set; }
        public Contact Contact { get; set; }
        public List<LineItem> LineItems { get; set; }
        public DateTime? Date { get; set; }
        public DateTime? DueDate { get; set; }
        public LineAmountTypes LineAmountTypes { get; set; }
        public string InvoiceNumber { get; set; }
        public string Reference { get; set; }
        public Guid? BrandingThemeID { get; set; }
        public StatusEnum Status { get; set; }
        public decimal? SubTotal { get; set; }
        public decimal? TotalTax { get; set; }
        public decimal? Total { get; set; }
        public decimal? AmountDue { get; set; }
    }

    public class Invoices
    {
        public List<Invoice> _Invoices { get; set; } = new List<Invoice>();
    }
}
