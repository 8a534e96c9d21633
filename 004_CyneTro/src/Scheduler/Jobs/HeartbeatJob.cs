using System;
using System.Threading.Tasks;
using CyneTro.BL;
using Quartz;

namespace CyneTro.Scheduler.Jobs
{
    /// <summary>
    /// Runs never overlap, so a ping that hangs cannot pile up behind the next five-minute firing.
    /// </summary>
    [DisallowConcurrentExecution]
    class HeartbeatJob : BaseJob, IJob
    {
        private readonly HeartbeatManager heartbeatManager;
        public HeartbeatJob() : base(typeof(HeartbeatJob))
        {
            heartbeatManager = new HeartbeatManager();
        }

        /// <summary>
        /// This method excutes task in given time
        /// </summary>
        /// <param name="context"></param>
        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                // Ping the server to check if its alive.
                heartbeatManager.Ping();
            }
            catch (Exception ex)
            {
                // Only logged; unlike the watch and interruption jobs, no stored state is reset
                // after a failure.
                logger.Error("Something went wrong when trying to ping.", ex);
            }
            return Task.CompletedTask;
        }
    }
}
