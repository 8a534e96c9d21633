/*
 * On working days, generates the prenote file through WhistlManager and, if that returns true,
 * emails its destination. Errors are logged to Elmah and NLog and are not rethrown.
 */
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers;
using Quartz;
using System;

namespace ElnoLix.BL.Scheduler.Jobs
{
    [DisallowConcurrentExecution]
   public class GenerateWhistlXLSXJob : IJob
    {
        private WhistlManager whistlManager;
        private MvcEmailManager emailManager;
        private NLogLogger logger;
        public GenerateWhistlXLSXJob()
        {
            whistlManager = new WhistlManager();
            emailManager = new MvcEmailManager();
            logger = new NLogLogger("joblog");
        }
        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            try
            {
                logger.LogInfo("start " + GetType().Name);
                // Working days are judged from the manager's holidays and the current UTC time, so
                // a run on a holiday only logs start and end.
                if (whistlManager.IsWorkingDay(whistlManager.Holidays, DateTime.UtcNow))
                {
                    string destination;
                    // The email goes to the same TNTMail address that the TNT job uses.
                    if (whistlManager.GeneratePrenoteFile(out destination))
                        emailManager.SendWhistlEmail(whistlManager.ConfigurationSetting.TNTMail, destination);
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
