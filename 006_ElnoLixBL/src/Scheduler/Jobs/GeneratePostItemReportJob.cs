/*
 * Quartz job that builds a daily post item report file for a fixed window and uploads it to the
 * report bucket named in appSettings. It deletes the local file once the upload reports success.
 * Errors go to Elmah and to the job log, message only.
 */
using System;
using System.Configuration;
using System.IO;
using Elmah;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers;
using Quartz;

namespace ElnoLix.BL.Scheduler.Jobs
{
    [DisallowConcurrentExecution]
    public class GeneratePostItemReportJob : IJob
    {
        private readonly ReportManager reportManager;
        private readonly S3StorageManager s3StorageManager;
        private readonly NLogLogger logger;
        private readonly string amazonBucketName = System.Configuration.ConfigurationManager.AppSettings["AmazonBucketNameReport"];

        public GeneratePostItemReportJob()
        {
            reportManager = new ReportManager();
            s3StorageManager = new S3StorageManager(null, null, null);
            logger = new NLogLogger("joblog");
        }

        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            try
            {
                logger.LogInfo("start " + GetType().Name);

                var now = DateTime.UtcNow;
                // The window runs from 18:00:00 on the previous UTC day to 17:59:59 today. A run
                // at 06:00 UTC covers yesterday 18:00:00 through today 17:59:59, so the window
                // ends after the run time.
                var startDate = (now.Date.AddDays(-1)).Add(new TimeSpan(18,0,0));
                var endDate = (now.Date).Add(new TimeSpan(17,59,59));

                var fileName = reportManager.GenerateDailyPostItemReport(startDate.ToUniversalTime(), endDate.ToUniversalTime(), 2, false);
                // The S3 key is the bare file name. When Store returns false, the local file is
                // left in place.
                if (s3StorageManager.Store(fileName, Path.GetFileName(fileName), amazonBucketName))
                {
                    File.Delete(fileName);
                }
                         

                logger.LogInfo("end " + GetType().Name);
            }
            catch (Exception exc)
            {
                //log to elmah
                ErrorLog.GetDefault(null).Log(new Error(exc));

                logger.LogError(GetType().Name + " end with error - " + exc.Message);
            }
        }


    }
}
