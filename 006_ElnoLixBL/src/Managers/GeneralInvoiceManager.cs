/*
 * Turns post items into invoices and reads back what an invoice covers. ManualCreateInvoice loads
 * an invoice configuration and the post items due in a date range, then raises the invoice at
 * Xero. It stores a local Invoice from Xero's reply, links each item to it through InvoicePostItem
 * rows, and stamps each item with the Xero invoice number. It then builds a spreadsheet report
 * with a generated password, emails the report and the password separately, and deletes the file.
 * GetPostItemsForInvoiceId follows those link rows back to both live and archived post items.
 */
using ElnoLix.DL.Entities;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers.Xero;
using ElnoLix.BL.Model;
using ElnoLix.Utilities.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Security;
using System.IO;

namespace ElnoLix.BL.Managers
{
    public class GeneralInvoiceManager : BaseManager
    {
        private PostManager postManager;
        private XeroManager xeroManager;
        private InvoiceManager invoiceManager;
        private NLogLogger nLogLogger;
        private SpreadSheetManager spreadSheetManager;
        private MvcEmailManager emailManager;

        public GeneralInvoiceManager()
        {
            postManager = new PostManager();
            xeroManager = new XeroManager();
            invoiceManager = new InvoiceManager();
            nLogLogger = new NLogLogger(GetType().Name);
            spreadSheetManager = new SpreadSheetManager();
            emailManager = new MvcEmailManager();
        }

        /// <summary>
        /// Runs two queries, one on live post items and one on archived post items. Each joins
        /// through InvoicePostItems on its own key column (PostItemId or ArchivedPostItemId) for
        /// the given invoice. Both results are materialised with ToList before the Union, so
        /// AsQueryable wraps an in-memory sequence, not a database query. Further filtering happens
        /// in memory. Union drops items that the type's equality treats as the same.
        /// </summary>
        public IQueryable<PostItemBase> GetPostItemsForInvoiceId(int id)
        {
            var regulars = DbContext.PostItems
                .Join(
                    DbContext.InvoicePostItems,
                    postItem => postItem.Id,
                    invoicePostItem => invoicePostItem.PostItemId,
                    (postItem, invoicePostItem) => new { postItem, invoicePostItem }
                )
                .Where(e => e.invoicePostItem.InvoiceId == id)
                .Select(e => e.postItem).ToList()
                .Select(x => x as PostItemBase);

            var archives = DbContext.ArchivedPostItems
                .Join(
                    DbContext.InvoicePostItems,
                    postItem => postItem.Id,
                    invoicePostItem => invoicePostItem.ArchivedPostItemId,
                    (postItem, invoicePostItem) => new { postItem, invoicePostItem }
                )
                .Where(e => e.invoicePostItem.InvoiceId == id)
                .Select(e => e.postItem).ToList()
                .Select(x => x as PostItemBase);

            var all = regulars.Union(archives);
            return all.AsQueryable();
        }

        /// <summary>
        /// Queues every row first and then calls SaveChanges once, so the whole list is written in
        /// one save. An empty list still calls SaveChanges, which then has nothing to write.
        /// </summary>
        public void AddInvoicePostItems(List<InvoicePostItem> invoicePostItems)
        {
            foreach(InvoicePostItem invoicePostItem in invoicePostItems)
            {
                DbContext.InvoicePostItems.Add(invoicePostItem);
            }
            DbContext.SaveChanges();
        }

        public async Task<int?> ManualCreateInvoice(int invoiceConfigurationId, DateTime fromDate, DateTime toDate)
        {
            var invoiceConfiguration = invoiceManager.GetInvoiceConfiguration(invoiceConfigurationId);
            var invoiceItems = postManager.GetPostItemsForInvoice(invoiceConfiguration, fromDate, toDate);
            // With no items in the range, the method returns null and nothing is sent to Xero or
            // stored.
            if (invoiceItems.Any())
            {
                XeroInvoiceResultModel invoiceResult = new XeroInvoiceResultModel();
                // If Xero fails, the error is logged and null is returned before any local
                // invoice, link row or InvoiceRef is written.
                try
                {
                    invoiceResult = await xeroManager.GenerateInvoice(invoiceConfiguration, invoiceItems, fromDate, toDate);
                }
                catch (Exception ex)
                {
                    nLogLogger.LogError("Unable to create invoice at Xero: ", ex);
                    return null;
                }

                // The link rows take invoice.Id, so the invoice must be created before
                // AddItemsToInvoice runs.
                var invoice = CreateInvoiceFromXero(invoiceResult, invoiceConfiguration, invoiceItems.Count);
                AddItemsToInvoice(invoice, invoiceItems);
                foreach(PostItem item in invoiceItems)
                {
                    item.InvoiceRef = invoiceResult.InvoiceNumber;
                }

                // The items came from postManager, so their InvoiceRef changes are saved through
                // postManager's context rather than this manager's own.
                postManager.DbContext.SaveChanges();

                // The password has 16 characters, at least 4 of them non-alphanumeric. It goes to
                // the report builder and is mailed in a separate message from the report.
                var password = Membership.GeneratePassword(16, 4);

                var fileName = spreadSheetManager.GenerateExcelReport(invoiceResult, invoiceItems, password);

                emailManager.SendBillingReportEmail(invoiceConfiguration.Email, invoiceResult.InvoiceNumber, fileName);
                emailManager.SendPasswordEmail(invoiceConfiguration.Email, password, invoiceResult.InvoiceNumber);

                // Polls once a second until the file is no longer in use, presumably after the
                // mail sends release it, and only then deletes the report.
                while (FileHelper.IsFileInUse(fileName))
                {
                    Thread.Sleep(1000);
                }

                try
                {
                    File.Delete(fileName);
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                return invoice.Id;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds one InvoicePostItem per item, filling only PostItemId and leaving the archived
        /// key unset, then saves them together through AddInvoicePostItems.
        /// </summary>
        private void AddItemsToInvoice(Invoice invoice, List<PostItem> items)
        {
            List<InvoicePostItem> invoiceItems = new List<InvoicePostItem>();
            foreach(PostItem item in items)
            {
                InvoicePostItem itemToAdd = new InvoicePostItem();
                itemToAdd.InvoiceId = invoice.Id;
                itemToAdd.PostItemId = item.Id;
                invoiceItems.Add(itemToAdd);
            }

            AddInvoicePostItems(invoiceItems);
        }

        /// <summary>
        /// Copies dates, number and amount from Xero's result and the configuration and
        /// organisation ids from the configuration. It stores the invoice through invoiceManager
        /// and returns the same object.
        /// </summary>
        private Invoice CreateInvoiceFromXero(XeroInvoiceResultModel invoiceResult, InvoiceConfiguration invoiceConfig, int itemCount)
        {
            var invoice = new Invoice();
            invoice.InvoiceConfigurationId = invoiceConfig.Id;
            invoice.DueDate = invoiceResult.DueDate;
            invoice.InvoiceDate = invoiceResult.InvoiceDate;
            invoice.Number = invoiceResult.InvoiceNumber;
            invoice.NumberOfItems = itemCount;
            invoice.OrganizationId = invoiceConfig.OrganizationId;
            invoice.Amount = invoiceResult.Amount;
            invoiceManager.CreateInvoice(invoice);

            return invoice;
        }
    }
}
