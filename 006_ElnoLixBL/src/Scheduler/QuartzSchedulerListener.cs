using Quartz;

namespace ElnoLix.BL.Scheduler
{
    /// <summary>
    /// Implements every ISchedulerListener callback with an empty body. QuartzJobScheduler
    /// registers it, so logic added here runs for that scheduler's events.
    /// </summary>
    public class QuartzSchedulerListener : ISchedulerListener
    {
        public void JobAdded(IJobDetail jobDetail)
        {

        }

        public void JobDeleted(JobKey jobKey)
        {
        }

        public void JobPaused(JobKey jobKey)
        {
        }

        public void JobResumed(JobKey jobKey)
        {
        }

        public void JobScheduled(ITrigger trigger)
        {
        }

        public void JobUnscheduled(TriggerKey triggerKey)
        {
        }

        public void JobsPaused(string jobGroup)
        {
        }

        public void JobsResumed(string jobGroup)
        {
        }

        /// <summary>
        /// Quartz reports scheduling failures here; this body neither logs nor rethrows them.
        /// </summary>
        public void SchedulerError(string msg, SchedulerException cause)
        {
        }

        public void SchedulerInStandbyMode()
        {
        }

        public void SchedulerShutdown()
        {
        }

        public void SchedulerShuttingdown()
        {
        }

        public void SchedulerStarted()
        {
        }

        public void SchedulerStarting()
        {
        }

        public void SchedulingDataCleared()
        {
        }

        public void TriggerFinalized(ITrigger trigger)
        {
        }

        public void TriggerPaused(TriggerKey triggerKey)
        {
        }

        public void TriggerResumed(TriggerKey triggerKey)
        {
        }

        public void TriggersPaused(string triggerGroup)
        {
        }

        public void TriggersResumed(string triggerGroup)
        {
        }
    }
}
