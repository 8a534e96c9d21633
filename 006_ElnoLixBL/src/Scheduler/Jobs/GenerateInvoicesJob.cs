/*
 * Creates Xero invoices for active invoice configurations and emails each billing address a
 * spreadsheet report, generated with a random password, with the password sent in a second email.
 * For each configuration it collects post items and creates the invoice. It then stamps the items
 * with the invoice number, saves, builds and mails the report, and deletes the file. Finally it
 * moves NextInvoiceDate forward. Only the Xero call has its own catch; any other exception
 * abandons the remaining configurations and is logged by the outer handler.
 */
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers;
using ElnoLix.BL.Managers.Xero;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Helper;
using Quartz;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.Security;

namespace ElnoLix.BL.Scheduler.Jobs
{
    [DisallowConcurrentExecution]
    public class GenerateInvoicesJob : IJob
    {
        private readonly XeroManager xeroManager;
        private readonly InvoiceManager invoiceManager;
        private readonly PostManager postManager;
        private readonly NLogLogger logger;
        private readonly SpreadSheetManager spreadSheetManager;
        private readonly MvcEmailManager emailManager;

        public GenerateInvoicesJob()
        {
            xeroManager = new XeroManager();
            invoiceManager = new InvoiceManager();
            postManager = new PostManager();
            spreadSheetManager = new SpreadSheetManager();
            emailManager = new MvcEmailManager();
            logger = new NLogLogger("joblog");
        }

        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            // This runs before the try block, so a failure while initialising the Xero client is
            // neither caught nor logged here and leaves Execute.
            xeroManager.InitializeXeroClient().Wait();
            try
            {
                logger.LogInfo("start " + GetType().Name);
                var count = 1;
                var invoiceConfigurations = invoiceManager.GetAllActiveInvoiceConfigurations(DateTime.UtcNow).ToList();
                if (invoiceConfigurations.Count > 0)
                {
                    foreach(var invoiceConfiguration in invoiceConfigurations)
                    {
                        List<PostItem> postItems = new List<PostItem>();
                        if(!invoiceConfiguration.Default)
                        {
                            postItems = postManager.GetPostItems(invoiceConfiguration);
                        }
                        else
                        {
                            // A default configuration also fetches the organisation's active
                            // configurations, which GetPostItems receives alongside the default
                            // one.
                            var savedInvoiceConfigurations = invoiceManager.GetActiveInvoiceConfigurations(invoiceConfiguration.OrganizationId).ToList();
                            postItems = postManager.GetPostItems(invoiceConfiguration, savedInvoiceConfigurations).ToList();
                        }
                        if (postItems.Count > 0)
                        {
                            // count starts at 1 and rises only after a successful invoice, so the
                            // 60-second pause comes before invoices 50, 100 and so on. For
                            // example, after 49 invoices count is 50, and the job sleeps before
                            // creating the next one.
                            if (count % 50 == 0)
                            {
                                System.Threading.Thread.Sleep(60000);
                            }
                            XeroInvoiceResultModel invoiceResult = new XeroInvoiceResultModel();
                            try
                            {
                                // A failed Xero call is logged, and continue skips the rest of the
                                // iteration, including the NextInvoiceDate advance. That
                                // configuration therefore stays where it was for this run.
                                invoiceResult = xeroManager.GenerateInvoice(invoiceConfiguration, postItems, fromDate: null, toDate: null).Result;
                            }
                            catch (Exception ex)
                            {
                                this.logger.LogError("Unable to create invoice at Xero: ", ex);
                                continue;
                            }
                          
                            foreach (var item in postItems)
                            {
                                item.InvoiceRef = invoiceResult.InvoiceNumber;
                            }
                            // Saves the invoice numbers set on the post items through the post
                            // manager's context.
                            postManager.DbContext.SaveChanges();
                            count++;
                            // sending email
                            var password = Membership.GeneratePassword(16, 4);
                            var filePath = spreadSheetManager.GenerateExcelReport(invoiceResult, postItems, password);
                            emailManager.SendBillingReportEmail(invoiceConfiguration.Email, invoiceResult.InvoiceNumber, filePath);
                            emailManager.SendPasswordEmail(invoiceConfiguration.Email, password, invoiceResult.InvoiceNumber);
                            // Polls once a second until FileHelper.IsFileInUse reports the report
                            // file free, then deletes it. A delete failure is thrown on to the
                            // outer catch, which stops the rest of the run.
                            while (FileHelper.IsFileInUse(filePath))
                            {
                                System.Threading.Thread.Sleep(1000);
                            }
                            try
                            {
                                File.Delete(filePath);
                            }
                            catch (Exception ex)
                            {
                                throw ex;
                            }
                        }
                        // Runs even when no post items were found. The date moves Frequency times
                        // 7 days, so a Frequency of 2 moves it 14 days ahead.
                        invoiceConfiguration.NextInvoiceDate = invoiceConfiguration.NextInvoiceDate.AddDays((int)invoiceConfiguration.Frequency * 7);
                        invoiceManager.DbContext.SaveChanges();
                    }
                }
                logger.LogInfo("end " + GetType().Name);
            }
            catch (Exception ex)
            {
                Elmah.ErrorLog.GetDefault(null).Log(new Elmah.Error(ex));
                logger.LogError(GetType().Name + " end with error - " + ex.Message);
            }
        }
    }
}
