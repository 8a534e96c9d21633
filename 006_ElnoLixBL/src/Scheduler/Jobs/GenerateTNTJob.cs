/*
 * On working days, generates the TNT file through WhistlManager and, if generation returns true,
 * emails the file's destination to the configured TNTMail address. Any exception is logged to
 * Elmah and NLog and is not rethrown.
 */
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers;
using Quartz;
using System;

namespace ElnoLix.BL.Scheduler.Jobs
{
    [DisallowConcurrentExecution]
    public class GenerateTNTJob:IJob
    {
        private WhistlManager whistlManager;
        private MvcEmailManager emailManager;
        private NLogLogger logger;
        public GenerateTNTJob()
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
                // Checks the manager's holiday list against the current UTC time. On other days
                // nothing is generated, but start and end are still logged.
                if (whistlManager.IsWorkingDay(whistlManager.Holidays, DateTime.UtcNow))
                {
                    string destination;
                    // When the result is false no email is sent; destination is used only when the
                    // call returns true.
                    if (whistlManager.GenerateTNTFile(out destination))
                        emailManager.SendWhistlEmail(whistlManager.ConfigurationSetting.TNTMail, destination);
                }
                logger.LogInfo("end " + GetType().Name);
            }catch(Exception ex)
            {
                Elmah.ErrorLog.GetDefault(null).Log(new Elmah.Error(ex));
                logger.LogError(GetType().Name + " end with error - " + ex.Message);
            }
        } 
    }
}
