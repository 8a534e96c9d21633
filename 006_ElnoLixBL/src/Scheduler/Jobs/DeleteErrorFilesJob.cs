/*
 * Quartz job that asks the S3 storage manager to delete files older than a configured number of
 * days from the error bucket. Both values come from appSettings. Failures go to Elmah and to the
 * job log, which gets only the message.
 */
namespace ElnoLix.BL.Scheduler.Jobs
{
    using Loggers;
    using Managers;
    using Quartz;
    using Elmah;
    using System;
    using System.Configuration;

    [DisallowConcurrentExecution]
    public class DeleteErrorFilesJob : IJob
    {
        private readonly S3StorageManager s3StorageManager;
        private NLogLogger logger;
        /// <summary>
        /// Parsed when the job object is built, so a missing or non-numeric "deleteErrorFilesAfter"
        /// throws there, outside the try block in Execute.
        /// </summary>
        private readonly int days = int.Parse(System.Configuration.ConfigurationManager.AppSettings["deleteErrorFilesAfter"]);
        private readonly string amazonBucketNameError = System.Configuration.ConfigurationManager.AppSettings["AmazonBucketNameError"];

        public DeleteErrorFilesJob()
        {
            s3StorageManager = new S3StorageManager(null, null, null);
            logger = new NLogLogger("joblog");
        }

        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            try
            {
                logger.LogInfo("start " + GetType().Name);

                s3StorageManager.DeleteOldErrorFiles(amazonBucketNameError, days);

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
