/*
 * Runs StatusManager.UpdatePostTrayAndPostRoomStatus and logs start and end to its own NLog
 * logger. SQL errors are logged only to NLog, while other exceptions also go to Elmah; neither
 * kind is rethrown.
 */
using System;
using System.Data.SqlClient;
using Elmah;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers;
using Quartz;


namespace ElnoLix.BL.Scheduler.Jobs
{
    [DisallowConcurrentExecution]
    public class UpdatePostTrayAndPostRoomStatus : IJob
    {
        private StatusManager statusManager;
        private NLogLogger logger;

        public UpdatePostTrayAndPostRoomStatus()
        {
            statusManager = new StatusManager();
            // Uses its own logger name instead of the "joblog" logger shared by most of the other
            // jobs.
            logger = new NLogLogger("update-post-tray-post-room-log");
        }

        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            try
            {
                logger.LogInfo("start " + GetType().Name);
                statusManager.UpdatePostTrayAndPostRoomStatus();
                logger.LogInfo("end " + GetType().Name);
            }
            catch (SqlException sqlExc)
            {
                // SqlException is caught before the general handler, so database errors do not
                // reach the Elmah log.
                logger.LogError(GetType().Name + " end with error - " + sqlExc.Message, sqlExc);
            }
            catch (Exception ex)
            {
                ErrorLog.GetDefault(null).Log(new Error(ex));
                logger.LogError(GetType().Name + " end with error - " + ex.Message, ex);
            }
        }
    }
}
