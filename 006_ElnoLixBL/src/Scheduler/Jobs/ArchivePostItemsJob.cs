/*
 * Quartz job that runs PostManager.ArchivePostItems once per trigger, between start and end
 * entries in the job log. Any exception goes to Elmah and to the log with its message appended,
 * and is not rethrown.
 */
using System;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers;
using Quartz;
using Elmah;

namespace ElnoLix.BL.Scheduler.Jobs
{
    [DisallowConcurrentExecution]
    public class ArchivePostItemsJob : IJob
    {
        private readonly NLogLogger logger;
        private readonly PostManager postManager;

        public ArchivePostItemsJob()
        {
            this.logger = new NLogLogger("joblog");
            postManager = new PostManager();
        }

        /// <summary>
        /// Nothing is awaited, so all the work runs synchronously before the returned task
        /// completes.
        /// </summary>
        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            try
            {
                logger.LogInfo("start " + GetType().Name);
                postManager.ArchivePostItems();
                logger.LogInfo("end " + GetType().Name);
            }
            catch (Exception exc)
            {
                //log to elmah
                ErrorLog.GetDefault(null).Log(new Error(exc));
                logger.LogError(GetType().Name + " end with error - " + exc.Message, exc);
            }
        }
    }
}
