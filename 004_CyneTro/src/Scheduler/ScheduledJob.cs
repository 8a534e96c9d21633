/*
 * Builds and starts a Quartz scheduler, then registers six background jobs, each paired with a
 * simple trigger that repeats forever at a fixed interval. Every async scheduler call is blocked
 * on with Result or Wait, so Run returns only once all jobs are registered. The jobs are folder
 * watching, old-file deletion, interruption handling, heartbeat, old-log deletion and token
 * refresh.
 */
using System.Security;
using CyneTro.Scheduler.Jobs;
using Quartz;
using Quartz.Impl;

namespace CyneTro.Scheduler
{
    class ScheduledJob : IScheduledJob
    {
        public void Run()
        {
            ISchedulerFactory schedFact = new StdSchedulerFactory();

            // get a scheduler
            IScheduler sched = schedFact.GetScheduler().Result;
            // The scheduler is started before any job is added; a simple trigger with no explicit
            // start time fires as soon as it is scheduled, so each job runs once right away and
            // then repeats at its interval.
            sched.Start().Wait();


            // A job key is its name plus group; Quartz's default job factory creates a new
            // instance of the job class for every firing, so each job constructor runs on every
            // run.
            IJobDetail watchJob = JobBuilder.Create<WatchJob>()
                .WithIdentity("WatchJob", "FolderMonitoring")
                .Build();

            IJobDetail deleteJob = JobBuilder.Create<DeleteJob>()
                .WithIdentity("DeleteJob", "DeleteOldFiles")
                .Build();

            IJobDetail interruptionHandlingJob = JobBuilder.Create<InterruptionHandlingJob>()
                .WithIdentity("InterruptionHandlingJob", "InterruptionHandling")
                .Build();

            IJobDetail heartbeatJob = JobBuilder.Create<HeartbeatJob>()
                .WithIdentity("HeartbeatJob", "Heartbeat")
                .Build();

            IJobDetail deleteLogsJob = JobBuilder.Create<DeleteLogsJob>()
                .WithIdentity("DeleteLogsJob", "DeleteOldLogFiles")
                .Build();

            IJobDetail tokenRefreshJob = JobBuilder.Create<TokenRefreshJob>()
                .WithIdentity("TokenRefreshJob", "TokenManagement")
                .Build();

            // Five seconds is the shortest interval here; because WatchJob disallows concurrent
            // execution, a run that lasts longer delays the next firing instead of overlapping it.
            ITrigger watchJobTrigger = TriggerBuilder.Create()
                .WithIdentity("WatchJobTrigger", "FolderMonitoring")
                .ForJob(watchJob)
                .WithSimpleSchedule(x => x
                    .WithIntervalInSeconds(5)
                    .RepeatForever())
                .Build();

            ITrigger deleteJobTrigger = TriggerBuilder.Create()
                .WithIdentity("DeleteJobTrigger", "DeleteOldFiles")
                .ForJob(deleteJob)
                .WithSimpleSchedule(x => x
                    .WithIntervalInMinutes(30)
                    .RepeatForever())
                .Build();

            // Two minutes between checks means a batch left half-processed is picked up again
            // within about two minutes.
            ITrigger interruptionHanlingJobTrigger = TriggerBuilder.Create()
                .WithIdentity("InterruptionHandlingJobTrigger", "interruptionHandling")
                .ForJob(interruptionHandlingJob)
                .WithSimpleSchedule(x => x
                    .WithIntervalInMinutes(2)
                    .RepeatForever())
                .Build();

            ITrigger heartbeatTrigger = TriggerBuilder.Create()
                .WithIdentity("HeartbeatTrigger", "Heartbeat")
                .ForJob(heartbeatJob)
                .WithSimpleSchedule(x => x
                    .WithIntervalInMinutes(5)
                    .RepeatForever())
                .Build();

            ITrigger tokenRefreshTrigger = TriggerBuilder.Create()
                .WithIdentity("TokenRefreshTrigger", "TokenManagement")
                .ForJob(tokenRefreshJob)
                .WithSimpleSchedule(x => x
                    .WithIntervalInMinutes(5)
                    .RepeatForever())
                .Build();

            // A 24-hour interval counts from when the trigger is scheduled, not from a fixed time
            // of day.
            ITrigger deleteLogJobTrigger = TriggerBuilder.Create()
                .WithIdentity("DeleteLogsJobTrigger", "DeleteOldLogFiles")
                .ForJob(deleteLogsJob)
                .WithSimpleSchedule(x => x
                    .WithIntervalInHours(24)
                    .RepeatForever())
                .Build();

            // StdSchedulerFactory hands back the same default scheduler within a process, so a
            // second call to Run would fail here because these job keys would already exist.
            sched.ScheduleJob(watchJob, watchJobTrigger).Wait();
            sched.ScheduleJob(deleteJob, deleteJobTrigger).Wait();
            sched.ScheduleJob(interruptionHandlingJob, interruptionHanlingJobTrigger).Wait();
            sched.ScheduleJob(heartbeatJob, heartbeatTrigger).Wait();
            sched.ScheduleJob(deleteLogsJob, deleteLogJobTrigger).Wait();
            sched.ScheduleJob(tokenRefreshJob, tokenRefreshTrigger).Wait();

        }
    }
}
