/*
 * Stores and maintains recurring invoice configurations per organization, the invoices made from
 * them, and the links between invoices and the post items they bill, all through the DbContext
 * inherited from BaseManager. Configuration writes manage each organization's default flag: create
 * and update clear the previous default when the incoming configuration is default, and deleting
 * the default promotes another remaining configuration. NextInvoiceDate is computed by
 * GetNextInvoiceDate from the current local time, and the dated GetAllActiveInvoiceConfigurations
 * overload finds configurations due on a given day. Queries return deferred IQueryables, except
 * GetPostItemsForInvoiceId, which loads its results into memory first.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using AutoMapper.QueryableExtensions;
using ElnoLix.BL.Loggers;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Managers
{
    public class InvoiceManager : BaseManager
    {
        private PostManager postManager;
        private NLogLogger nLogLogger;
        private SpreadSheetManager spreadSheetManager;
        private MvcEmailManager emailManager;

        public InvoiceManager()
        {
            postManager = new PostManager();
            // The logger is named after the runtime type, so a subclass logs under its own name.
            nLogLogger = new NLogLogger(GetType().Name);
            spreadSheetManager = new SpreadSheetManager();
            emailManager = new MvcEmailManager();
        }

        /// <summary>
        /// Get's a list of all avaialable BrandingThemes to apply to an invoice.  <see cref="ElnoLix.CommonModels.AdminModels.Invoice.InvoiceConfigurationVM.BrandingTheme"/>
        /// </summary>
        /// <returns></returns>
        public IQueryable<BrandingTheme> GetBrandingThemes()
        {
            var brandingThemes = DbContext.BrandingThemes.Where(b => b.IsActive);
            return brandingThemes;
        }

        /// <summary>
        /// Get's a list of all available Tax types to apply to an invoice. <see cref="ElnoLix.CommonModels.AdminModels.Invoice.InvoiceConfigurationVM.TaxType"/>
        /// </summary>
        /// <returns></returns>
        public IQueryable<TaxType> GetTaxTypes()
        {
            var taxTypes = DbContext.TaxTypes.Where(b => b.IsActive);
            return taxTypes;
        }

        /// <summary>
        /// Get's a list of all available Account Codes to apply to an invoice.  <see cref="ElnoLix.CommonModels.AdminModels.Invoice.InvoiceConfigurationVM.AccountCode"/>
        /// </summary>
        /// <returns></returns>
        public IQueryable<AccountCode> GetAccountCodes()
        {
            var taxTypes = DbContext.AccountCodes.Where(b => b.IsActive);
            return taxTypes;
        }

        /// <summary>
        /// Stamps creation times on the configuration and its rules, treating null Rules as empty,
        /// then schedules the first invoice. An organization with no non-deleted configuration gets
        /// this one as its default whatever the incoming flag says. The demotion of any previous
        /// default and the insert are written by the single SaveChanges.
        /// </summary>
        public void CreateInvoiceConfiguration(InvoiceConfiguration configuration)
        {
            configuration.CreatedDate = DateTime.UtcNow;
            if (configuration.Rules == null)
            {
                configuration.Rules = new List<InvoiceRule>();
            }

            foreach (var rule in configuration.Rules)
            {
                rule.CreatedDate = DateTime.UtcNow;
            }

            //Calculate the first invoice date
            //NOTE: For the pop the date when the configuration is set up will be used as the "processed" date of the invoice for the payment terms.

            configuration.NextInvoiceDate = GetNextInvoiceDate(DateTime.Now, configuration.DayOfInvoice, (int)configuration.Frequency);
            var organizationInvoiceConfigurations = DbContext.InvoiceConfigurations.Where(i => i.OrganizationId == configuration.OrganizationId && !i.IsDeleted);

            if (organizationInvoiceConfigurations.Count() == 0)
            {
                configuration.Default = true;
            }

            if (configuration.Default)
            {
                var defaultInvoiceConfiguration =
                    DbContext.InvoiceConfigurations.FirstOrDefault(i =>
                        i.OrganizationId == configuration.OrganizationId && i.Default && !i.IsDeleted);
                if (defaultInvoiceConfiguration != null)
                {
                    defaultInvoiceConfiguration.Default = false;
                }
            }

            DbContext.InvoiceConfigurations.Add(configuration);
            DbContext.SaveChanges();
        }

        public InvoiceConfiguration GetInvoiceConfiguration(int id)
        {
            return DbContext.InvoiceConfigurations.FirstOrDefault(i => i.Id == id);
        }

        /// <summary>
        /// Returns startDate moved to the next dayOfInvoice when frequency is positive, or to the
        /// following day otherwise, keeping its time of day. The modulo keeps the offset in 0..6.
        /// For example, Wednesday (3) to Monday (1) gives (1 - 3 + 7) % 7 = 5 days, and a start on
        /// Monday gives 0, so startDate itself is returned.
        /// </summary>
        public DateTime GetNextInvoiceDate(DateTime startDate, DayOfWeek dayOfInvoice, int frequency)
        {
            int daysTillInvoice = 1;

            if (frequency > 0)
            {
                daysTillInvoice = ((int)dayOfInvoice - (int)startDate.DayOfWeek + 7) % 7;
            }

            return startDate.AddDays(daysTillInvoice);
        }

        public IQueryable<InvoiceConfiguration> GetAllActiveInvoiceConfigurations()
        {
            return DbContext.InvoiceConfigurations.Where(i => i.IsDeleted == false);
        }

        /// <summary>
        /// TruncateTime runs in SQL and drops the stored time. Every non-deleted configuration
        /// whose NextInvoiceDate falls on the calendar day of now matches, whatever its hour.
        /// </summary>
        public IQueryable<InvoiceConfiguration> GetAllActiveInvoiceConfigurations(DateTime now)
        {
            var today = now.Date;
            return DbContext.InvoiceConfigurations.Where(i => i.IsDeleted == false && DbFunctions.TruncateTime(i.NextInvoiceDate) == today);
        }

        public IQueryable<InvoiceConfiguration> GetActiveInvoiceConfigurations(int organizationId)
        {
            return DbContext.InvoiceConfigurations.Where(i => i.IsDeleted == false && i.OrganizationId == organizationId);
        }

        /// <summary>
        /// Soft-deletes by setting IsDeleted, and an unknown id does nothing. If the deleted
        /// configuration was the default, some other non-deleted configuration of the same
        /// organization becomes default, so the organization keeps one while any remain.
        /// </summary>
        public void DeleteInvoiceConfiguration(int id)
        {
            var config = DbContext.InvoiceConfigurations.FirstOrDefault(i => i.Id == id);

            if (config != null)
            {
                config.IsDeleted = true;
                if (config.Default)
                {
                    var otherConfiguration =
                        DbContext.InvoiceConfigurations.FirstOrDefault(i =>
                            i.Id != config.Id && i.OrganizationId == config.OrganizationId && !i.IsDeleted);

                    if (otherConfiguration != null)
                    {
                        otherConfiguration.Default = true;
                    }
                }

                DbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Copies the editable fields onto the tracked entity. When the incoming configuration is
        /// default, any other default of the organization is demoted first; its own id is excluded
        /// from that search. NextInvoiceDate is recomputed from now, so each edit reschedules the
        /// next invoice.
        /// </summary>
        public void UpdateInvoiceConfiguration(InvoiceConfiguration invoiceConfigurationNew)
        {
            if (invoiceConfigurationNew.Default)
            {
                var defaultInvoiceConfiguration =
                    DbContext.InvoiceConfigurations.FirstOrDefault(i =>
                        i.Id != invoiceConfigurationNew.Id && i.OrganizationId == invoiceConfigurationNew.OrganizationId && i.Default && !i.IsDeleted);
                if (defaultInvoiceConfiguration != null)
                {
                    defaultInvoiceConfiguration.Default = false;
                }
            }

            var invoiceConfigOriginal = DbContext.InvoiceConfigurations.FirstOrDefault(i => i.Id == invoiceConfigurationNew.Id);

            //Calculate the next invoice date

            invoiceConfigOriginal.NextInvoiceDate = GetNextInvoiceDate(DateTime.Now, invoiceConfigurationNew.DayOfInvoice, (int)invoiceConfigurationNew.Frequency);
            invoiceConfigOriginal.OrganizationId = invoiceConfigurationNew.OrganizationId;
            invoiceConfigOriginal.CompanyName = invoiceConfigurationNew.CompanyName;
            invoiceConfigOriginal.DayOfInvoice = invoiceConfigurationNew.DayOfInvoice;
            invoiceConfigOriginal.Frequency = invoiceConfigurationNew.Frequency;
            invoiceConfigOriginal.PaymentTerms = invoiceConfigurationNew.PaymentTerms;
            invoiceConfigOriginal.AccountCode = invoiceConfigurationNew.AccountCode;
            invoiceConfigOriginal.TaxType = invoiceConfigurationNew.TaxType;
            invoiceConfigOriginal.BrandingTheme = invoiceConfigurationNew.BrandingTheme;
            invoiceConfigOriginal.Default = invoiceConfigurationNew.Default;

            invoiceConfigOriginal.Email = invoiceConfigurationNew.Email;
            // Takes a snapshot with ToList because removing a rule entity also takes it out of the
            // tracked Rules collection being enumerated. Removing the rules through InvoiceRules
            // deletes the old rows, so after SaveChanges only the submitted rules remain.
            var rools = invoiceConfigOriginal.Rules.ToList();
            foreach (var rule in rools)
            {
                DbContext.InvoiceRules.Remove(rule);
            }

            invoiceConfigOriginal.Rules = invoiceConfigurationNew.Rules;
            invoiceConfigOriginal.UpdatedDate = DateTime.UtcNow;
            DbContext.SaveChanges();
        }

        public IQueryable<Invoice> GetAllInvoices()
        {
            return DbContext.Invoices;
        }

        public IQueryable<Invoice> GetAllInvoicesForToday()
        {
            // DateTime.Today is local midnight, so this matches CreatedDate values from the start
            // of the server's current local day onward.
            var invoices = DbContext.Invoices.Where(iv => iv.CreatedDate >= DateTime.Today);
            return invoices;
        }

        /// <summary>
        ///  Get post items that were posted for the scope of the invoice - This needs to query posted items and archived posted items and join on invoice id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IQueryable<PostItemBase> GetPostItemsForInvoiceId(int id)
        {
            // Live and archived items come from separate queries because an InvoicePostItem links
            // through either PostItemId or ArchivedPostItemId. Each query is loaded with ToList
            // before the cast to PostItemBase.
            var Postitems = (from postItem in DbContext.PostItems
                             join invoicePostItem in DbContext.InvoicePostItems
                             on postItem.Id equals invoicePostItem.PostItemId
                             where invoicePostItem.InvoiceId == id
                             select postItem).ToList().Select(x => (PostItemBase)x);

            var ArchivedPostItems = (from postItem in DbContext.ArchivedPostItems
                                     join invoicePostItem in DbContext.InvoicePostItems
                                     on postItem.Id equals invoicePostItem.ArchivedPostItemId
                                     where invoicePostItem.InvoiceId == id
                                     select postItem).ToList().Select(x => (PostItemBase)x);

            // Union runs in memory and drops duplicates by the type's equality. AsQueryable only
            // wraps the list, so further operators on the result run in memory, not in the
            // database.
            var items = Postitems.Union(ArchivedPostItems);

            return items.AsQueryable();
        }

        /// <summary>
        /// Get Invoice by Invoice Id
        /// </summary>
        /// <param name="id"></param>
        public Invoice GetInvoiceById(int id)
        {
            var invoice = DbContext.Invoices.Where(inv => inv.Id == id).FirstOrDefault();
            return invoice;
        }

        public void CreateInvoice(Invoice invoice)
        {
            DbContext.Invoices.Add(invoice);
            DbContext.SaveChanges();
        }

        /// <summary>
        /// Adds a list of InvoicePostItems/join entities to the database
        /// </summary>
        /// <param name="invoicePostItems"></param>
        public void AddInvoicePostItems(List<InvoicePostItem> invoicePostItems)
        {
            // All rows are added first and then written by one SaveChanges.
            foreach (var invoicePostItem in invoicePostItems)
            {
                DbContext.InvoicePostItems.Add(invoicePostItem);
            }
            DbContext.SaveChanges();
        }
    }
}
