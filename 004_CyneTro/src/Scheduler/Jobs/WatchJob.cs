using System;
using System.Threading.Tasks;
using CyneTro.BL;
using Quartz;

namespace CyneTro.Scheduler.Jobs
{
    /// <summary>
    /// Fires every five seconds, and this attribute makes a long scan delay the next run rather
    /// than overlap it.
    /// </summary>
    [DisallowConcurrentExecution]
    class WatchJob : BaseJob, IJob
    {
        private readonly WorkflowManager workflowManager;
        public WatchJob() : base(typeof(WatchJob))
        {
            workflowManager = new WorkflowManager();
        }

        /// <summary>
        /// This function starts watching folder that contains files to be 
        /// processed and sent over the postal api.
        /// </summary>
        /// <param name="context"></param>
        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                // triggers workflows from user folder.
                workflowManager.StartWatchingUserFolders();
            }
            catch (Exception ex)
            {
                logger.Error("Something went wrong when trying to start watching user folder.", ex);
                // Clears UnderProcessBatchId, a different setting from the one the interruption
                // job clears, so the next scan does not start from this id.
                Setting.UnderProcessBatchId = null;
            }
            return Task.CompletedTask;
        }
    }
}
