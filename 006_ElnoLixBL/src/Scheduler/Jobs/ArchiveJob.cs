/*
 * Quartz job that, on each trigger, asks the S3 storage manager to archive old files, passing it
 * the main bucket name and the error bucket name read from appSettings. It writes start and end
 * lines to the "joblog" logger. A failure is written to Elmah and to the job log and then
 * swallowed, so Quartz sees the run end normally.
 */
namespace ElnoLix.BL.Scheduler.Jobs
{
    using Loggers;
    using Managers;
    using Quartz;
    using Elmah;
    using System;
    using System.Configuration;

    /// <summary>
    /// Quartz will not start this job while a previous run of the same job detail is still going.
    /// </summary>
    [DisallowConcurrentExecution]
    public class ArchiveJob : IJob
    {
        private S3StorageManager s3StorageManager;
        private NLogLogger logger;

        private readonly string amazonBucketName = System.Configuration.ConfigurationManager.AppSettings["AmazonBucketName"];
        private readonly string amazonBucketNameError = System.Configuration.ConfigurationManager.AppSettings["AmazonBucketNameError"];

        public ArchiveJob()
        {
            s3StorageManager = new S3StorageManager(null, null, null);            
            logger = new NLogLogger("joblog");
        }
        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            try
            {
                logger.LogInfo("start " + GetType().Name);

                s3StorageManager.ArchiveOldFiles(amazonBucketName, amazonBucketNameError);

                logger.LogInfo("end " + GetType().Name);
            }
            catch (Exception exc)
            {
                //log to elmah
                ErrorLog.GetDefault(null).Log(new Error(exc));

                logger.LogError(GetType().Name + " end with error.", exc);
            }
        }
    }
}
