/*
 * Quartz job that calls InboundPostItemManager.CheckForNewPost once per trigger and logs start and
 * end to the job log. Exceptions are recorded in Elmah and in the log, with the message added, and
 * are then swallowed rather than passed to Quartz.
 */
using Elmah;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers;
using Quartz;
using System;

namespace ElnoLix.BL.Scheduler.Jobs
{
    /// <summary>
    /// Overlapping triggers wait instead of running a second check in parallel.
    /// </summary>
    [DisallowConcurrentExecution]
    public class CheckInboundPost : IJob
    {
        private InboundPostItemManager inboundManager;
        private NLogLogger logger;

        public CheckInboundPost()
        {
            inboundManager = new InboundPostItemManager();
            logger = new NLogLogger("joblog");
        }
        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            try
            {
                logger.LogInfo("start " + GetType().Name);

                inboundManager.CheckForNewPost();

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
