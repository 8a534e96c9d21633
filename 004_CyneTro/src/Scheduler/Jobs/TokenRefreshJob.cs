/*
 * Quartz job that calls TokenManager.RefreshAccessTokenIfExpired while Identity reports a
 * signed-in user, logging the start and end. DisallowConcurrentExecution keeps runs of the same
 * job detail from overlapping. Errors are logged but not rethrown, so Quartz sees the run as
 * finished.
 */
using CyneTro.BL;
using Quartz;
using System;
using System.Threading.Tasks;

namespace CyneTro.Scheduler.Jobs
{
    [DisallowConcurrentExecution]
    internal class TokenRefreshJob : BaseJob, IJob
    {
        public TokenRefreshJob() : base(typeof(TokenRefreshJob)) { }

        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                if (!Identity.IsAuthenticated)
                    return;

                logger.Info("Starting periodic token refresh check...");

                await TokenManager.RefreshAccessTokenIfExpired();

                logger.Info("Periodic token refresh check completed.");
            }
            catch (Exception ex)
            {
                logger.Error("Error during periodic token refresh.", ex);
            }
        }
    }
}
