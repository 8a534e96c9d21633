/*
 * Scheduled job that asks a new WorkflowManager to delete old files on each firing, logging any
 * exception rather than letting it reach the scheduler.
 */
using Quartz;
using System;
using System.Threading.Tasks;
using log4net;
using CyneTro.BL;

namespace CyneTro.Scheduler.Jobs
{
    /// <summary>
    /// DisallowConcurrentExecution makes Quartz hold back a firing while the previous run of this
    /// job is still going, so deletions never overlap.
    /// </summary>
    [DisallowConcurrentExecution]
    class DeleteJob : BaseJob, IJob
    {
        public DeleteJob() : base(typeof(DeleteJob))
        { }

        /// <summary>
        /// This method executes task in given time
        /// </summary>
        /// <param name="context"></param>
        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                WorkflowManager manager = new WorkflowManager();
                manager.DeleteOldFiles();
            }
            catch (Exception ex)
            {
                logger.Error("Something went wrong when trying to delete old files.", ex);
            }
            // The work runs synchronously, so an already completed task is returned once it ends
            // or fails.
            return Task.CompletedTask;
        }
    }
}
