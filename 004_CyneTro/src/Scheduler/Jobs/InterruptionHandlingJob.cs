using System;
using System.Threading.Tasks;
using CyneTro.BL;
using Quartz;

namespace CyneTro.Scheduler.Jobs
{
    /// <summary>
    /// Runs never overlap, so a slow reprocess delays the next two-minute firing instead of running
    /// twice at once.
    /// </summary>
    [DisallowConcurrentExecution]
    class InterruptionHandlingJob : BaseJob, IJob
    {
        private readonly WorkflowManager workflowManager;
        public InterruptionHandlingJob() : base(typeof(InterruptionHandlingJob))
        {
            workflowManager = new WorkflowManager();
        }

        /// <summary>
        /// This method excutes task in given time
        /// </summary>
        /// <param name="context"></param>
        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                /*
                 * Checks if any workflow is being under processing.
                 * If so, reprocesses it.
                 */
                workflowManager.ReprocessFile();
            }
            catch (Exception ex)
            {
                logger.Error("Something went wrong when trying to reprocess file.", ex);
                // The stored batch id is cleared after a failure, so the next run does not start
                // from this id.
                Setting.UnderProcessLeftBatchId = null;
            }
            return Task.CompletedTask;
        }
    }
}
