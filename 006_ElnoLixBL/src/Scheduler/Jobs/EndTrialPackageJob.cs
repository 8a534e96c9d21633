/*
 * Ends the trial for each organisation returned by GetTrialOrganisations, moving it to the
 * Standard package and then emailing its account number. An error for one organisation is logged
 * to Elmah and NLog, and the loop continues. An error outside the loop is logged the same way and
 * is not rethrown.
 */
using Elmah;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers;
using ElnoLix.Utilities.Enums;
using Quartz;
using System;
using System.Linq;

namespace ElnoLix.BL.Scheduler.Jobs
{
    /// <summary>
    /// Quartz will not start another run of this job while one is still executing.
    /// </summary>
    [DisallowConcurrentExecution]
    public class EndTrialPackageJob : IJob
    {
        private OrganisationManager organisationManager;
        private MvcEmailManager emailManager;
        private NLogLogger logger;

        public EndTrialPackageJob()
        {
            organisationManager = new OrganisationManager();
            emailManager = new MvcEmailManager();
            logger = new NLogLogger("joblog");
        }

        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            try
            {
                logger.LogInfo("start " + GetType().Name);
                var orgs = organisationManager.GetTrialOrganisations();
                // ToList reads all of the organisations before EndTrialPeriod changes any of them.
                foreach (var org in orgs.ToList())
                {
                    try
                    {
                        // The email is sent only if EndTrialPeriod returns without throwing.
                        organisationManager.EndTrialPeriod(org, PackageTypes.Standard);
                        emailManager.SendEndTrialEmail(org.AccountNumber);
                    }
                    catch (Exception ex)
                    {
                        Elmah.ErrorLog.GetDefault(null).Log(new Elmah.Error(ex));
                        logger.LogError(GetType().Name + " end with error - " + ex.Message);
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
