/*
 * Recalculates every organisation's spend figures from two consecutive date ranges and stores them
 * through OrganisationManager. Spend is computed once per range for all organisations. Each
 * organisation's two results are then matched by id, and CalculateSpend combines them into a
 * change value and two amounts, which are saved and logged.
 */
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers;
using Quartz;
using System;
using System.Linq;

namespace ElnoLix.BL.Scheduler.Jobs
{
    [DisallowConcurrentExecution]
    public class UpdateOrganizationSpentJob : IJob
    {
        private AccountManager accountManager;
        private OrganisationManager organisationManager;
        private NLogLogger logger;
        public UpdateOrganizationSpentJob()
        {
            this.accountManager = new AccountManager();
            organisationManager = new OrganisationManager();
            logger = new NLogLogger("joblog");
        }

        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            try
            {
                logger.LogInfo("start " + GetType().Name);
                // The three dates come from two months back, one month back and now, each passed
                // through FirstDayOfMonth. The two CalculateSpend calls below use them as
                // consecutive ranges, the earlier range first.
                DateTime lastMontFirsDayDate = accountManager.FirstDayOfMonth(DateTime.UtcNow.AddMonths(-2));
                DateTime twoMontFirsDayDate = accountManager.FirstDayOfMonth(DateTime.UtcNow.AddMonths(-1));
                DateTime currentMontFirsDayDate = accountManager.FirstDayOfMonth(DateTime.UtcNow);
                var lastMonthOrgsSpentModel = accountManager.CalculateSpend(lastMontFirsDayDate, twoMontFirsDayDate);
                var lastTwoMonthOrgsSpentModel = accountManager.CalculateSpend(twoMontFirsDayDate, currentMontFirsDayDate);
                var orgs = accountManager.DbContext.Organizations.ToList();
                foreach (var org in orgs)
                {
                    int? changes;
                    decimal spentAmount, beforeSpentAmount;
                    // An organisation with no entry for a range gets null from FirstOrDefault, and
                    // CalculateSpend receives that null.
                    var lastMonthResult = lastMonthOrgsSpentModel.FirstOrDefault(o => o.OrgId == org.Id);
                    var lastTwoMonthResult = lastTwoMonthOrgsSpentModel.FirstOrDefault(o => o.OrgId == org.Id);
                    // This overload takes the earlier range's result first and returns the change
                    // and the two amounts through out parameters.
                    accountManager.CalculateSpend(lastMonthResult, lastTwoMonthResult, out changes, out spentAmount, out beforeSpentAmount);
                    organisationManager.UpdateSpentAmounts(org.Id, changes, spentAmount, beforeSpentAmount);
                    // beforeSpentAmount is logged as "Last month" and spentAmount as "Last two
                    // month", the same values passed to UpdateSpentAmounts.
                    logger.LogInfo($"Org {org.Id} Last month spent {beforeSpentAmount} Last two month spent {spentAmount} changes {changes}");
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
