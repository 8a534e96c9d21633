/*
 * On working days, runs the automatic transfer batch, with the onlyFastTrack job-data flag
 * choosing the mode. Fast-track runs also build a daily post item report, upload it to S3 and
 * record the period it covers. Any failure is logged to Elmah and NLog, including the inner
 * exception's message and stack if there is one. An alert email also goes from the configured
 * sender to the configured recipient.
 */
using System;
using System.IO;
using Elmah;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers;
using Quartz;
using ElnoLix.Utilities.Enums;
using System.Configuration;

namespace ElnoLix.BL.Scheduler.Jobs
{
    [DisallowConcurrentExecution]
	public class TransferToFTPJob : IJob
	{   
		private TransferManager transferManager;
		private readonly ReportManager reportManager;
		private readonly S3StorageManager s3StorageManager;
		/// <summary>
		/// These three settings are read from AppSettings each time a job instance is created.
		/// </summary>
		private readonly string sender = System.Configuration.ConfigurationManager.AppSettings["customNotificationsSender"];
		private readonly string recipient = System.Configuration.ConfigurationManager.AppSettings["customRecipient"];
		private readonly string amazonBucketName = System.Configuration.ConfigurationManager.AppSettings["AmazonBucketNameReport"];
		private EmailManager emailManager;
		private NLogLogger logger;
		public TransferToFTPJob()
		{
			transferManager = new TransferManager();
			reportManager = new ReportManager();
			s3StorageManager = new S3StorageManager();
			emailManager = new EmailManager();
			logger = new NLogLogger("joblog");
		}

		public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
		{
			try
			{
				logger.LogInfo("start " + GetType().Name);
                var now = DateTime.UtcNow;
                // Returning here skips the closing "end" log line, so a non-working day logs only
                // "start".
                if (!transferManager.IsWorkingDay(transferManager.Holidays, now))
                    return;
                // The merged job data must hold "onlyFastTrack" as a string that bool.Parse
                // accepts, such as "true" or "false". A missing, non-string or unparsable value
                // throws, which goes to the catch and sends the alert email.
                var onlyFastTrack = bool.Parse((string)context.MergedJobDataMap.Get("onlyFastTrack"));
                transferManager.AutomaticBatch(onlyFastTrack);
                var endDate = DateTime.UtcNow;

                var lastReport = this.reportManager.GetLastReportByType(ReportTypes.PostItemDailyAuto);
                // The report window starts where the last automatic daily report ended, so
                // consecutive reports cover adjacent periods. With no earlier report, the window
                // starts one day before endDate.
                var startDate = lastReport?.EndDate ?? endDate.AddDays(-1);

                if (onlyFastTrack)
                {
                    logger.LogInfo("start generating post item daily report");
                    var filePath = this.reportManager.GenerateDailyPostItemReport(startDate, endDate, 2, true);
                    // The local file is deleted only when the upload returns true, but the report
                    // details are stored either way.
                    if (s3StorageManager.Store(filePath, Path.GetFileName(filePath), amazonBucketName))
                        File.Delete(filePath);
                    this.reportManager.StoreReportDetails(Path.GetFileName(filePath), ReportTypes.PostItemDailyAuto,
                        startDate, endDate);
                    logger.LogInfo("end generating post item daily report");
                }
            }
            catch (Exception ex)
			{
				Elmah.ErrorLog.GetDefault(null).Log(new Elmah.Error(ex));
                var innerMessage = string.Empty;
                var innerStack = string.Empty;
                if (ex.InnerException != null)
                {
                    innerMessage = ex.InnerException.Message;
                    innerStack = ex.InnerException.StackTrace;
                }
				logger.LogError(GetType().Name + " end with error - " + ex.Message + " - \r\n Stack: " + ex.StackTrace + " " + (innerMessage != string.Empty ? "\r\n - Inner: " + innerMessage + "\r\n Stack: " + innerStack : string.Empty));
				emailManager.SendEmail(sender, recipient, "Transfer Item failing Job", DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss") + " - Transfer items Job was failed with error - " + ex.Message);
			}
			// Reached after both a successful run and a handled failure, but not after the early
			// return for non-working days.
			logger.LogInfo("end " + GetType().Name);
		}
	}
}
