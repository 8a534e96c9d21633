/*
 * Sends trial-ending notifications in three passes, for the organisations GetTrialOrganisations
 * returns with 1, 3 and 7 as its argument. Each pass sends through CustomNotificationEmail with
 * the matching notification type. A failure for one organisation is logged to Elmah and NLog, and
 * that pass moves on to the next organisation. A failure outside those per-organisation blocks,
 * such as in the query itself, skips the remaining passes and is logged by Execute.
 */
using System;
using System.Linq;
using Elmah;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers;
using ElnoLix.Utilities.Enums;
using Quartz;

namespace ElnoLix.BL.Scheduler.Jobs
{
    /// <summary>
    /// Quartz waits for a running instance of this job to finish before starting another.
    /// </summary>
    [DisallowConcurrentExecution]
    public class TrailPackageEmailJob : IJob
    {
        private OrganisationManager organisationManager;
        private CustomNotificationEmail customNotificationEmail;
        private NLogLogger logger;
        public TrailPackageEmailJob()
        {
            organisationManager = new OrganisationManager();
            customNotificationEmail = new CustomNotificationEmail();
            logger = new NLogLogger("joblog");
        }
        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            try
            {
                logger.LogInfo("start " + GetType().Name);
                // The passes run in the order 1, 3, 7 days, so an exception from the 1-day query
                // also skips the 3-day and 7-day passes.
                SendEmail(CustomNotificationEmailType.TrialEnding1Day);
                SendEmail(CustomNotificationEmailType.TrialEnding3Days);
                SendEmail(CustomNotificationEmailType.TrialEnding7Days);
                logger.LogInfo("end " + GetType().Name);
            }
            catch (Exception ex)
            {
                Elmah.ErrorLog.GetDefault(null).Log(new Elmah.Error(ex));
                logger.LogError(GetType().Name + " end with error - " + ex.Message);
            }
        }

        /// <summary>
        /// Maps each type to a day count: TrialEnding1Day to 1, TrialEnding3Days to 3 and
        /// TrialEnding7Days to 7. Any other type sends nothing. The three cases differ only in that
        /// count.
        /// </summary>
        private void SendEmail(CustomNotificationEmailType type)
        {
            switch (type)
            {
                case CustomNotificationEmailType.TrialEnding1Day:
                    // ToList loads all matching organisations before the first email is sent, and
                    // the same type is passed on, so each email matches the day count it was
                    // queried with.
                    var oneDayLeftOrgs = organisationManager.GetTrialOrganisations(1).ToList();
                    foreach (var org in oneDayLeftOrgs)
                    {
                        try
                        {
                            customNotificationEmail.SendNotification(org, type);
                        }
                        catch (Exception ex)
                        {
                            Elmah.ErrorLog.GetDefault(null).Log(new Elmah.Error(ex));
                            logger.LogError(GetType().Name + " end with error - " + ex.Message);
                        }
                    }
                    break;
                case CustomNotificationEmailType.TrialEnding3Days:
                    var threeDaysOrgs = organisationManager.GetTrialOrganisations(3).ToList();
                    foreach (var org in threeDaysOrgs)
                    {
                        try
                        {
                            customNotificationEmail.SendNotification(org, type);
                        }
                        catch (Exception ex)
                        {
                            Elmah.ErrorLog.GetDefault(null).Log(new Elmah.Error(ex));
                            logger.LogError(GetType().Name + " end with error - " + ex.Message);
                        }
                    }
                    break;
                case CustomNotificationEmailType.TrialEnding7Days:
                    var sevenDaysOrgs = organisationManager.GetTrialOrganisations(7).ToList();
                    foreach (var org in sevenDaysOrgs)
                    {
                        try
                        {
                            customNotificationEmail.SendNotification(org, type);
                        }
                        catch (Exception ex)
                        {
                            Elmah.ErrorLog.GetDefault(null).Log(new Elmah.Error(ex));
                            logger.LogError(GetType().Name + " end with error - " + ex.Message);
                        }
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
