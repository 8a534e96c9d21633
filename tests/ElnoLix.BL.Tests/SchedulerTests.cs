/*
 * Starts the host's Quartz scheduler from its settings in each test's constructor and puts it in
 * standby again on Dispose. Trigger reads a trigger from the FTP transfer group. One test checks
 * the 15 scheduled jobs and the job data of the two FTP triggers; the other checks that
 * ResheduleJob changes both the live trigger and quartz_jobs.xml.
 */
using System.IO;
using System.Linq;
using ElnoLix.BL.Scheduler;
using Quartz;
using Quartz.Impl.Matchers;
using Xunit;

namespace ElnoLix.BL.Tests
{
    /// <summary>The host's scheduler on the host's settings; it is put back in standby so no job fires during other tests.</summary>
    public class SchedulerTests : BlTest
    {
        private readonly IScheduler scheduler;

        public SchedulerTests()
        {
            QuartzJobScheduler.Instance.StartJob();
            scheduler = QuartzJobScheduler.Instance.SchedulerInstance;
        }

        public override void Dispose()
        {
            // Standby stops triggers from firing while leaving the shared scheduler instance in
            // place for later tests.
            scheduler.Standby().GetAwaiter().GetResult();
            base.Dispose();
        }

        private ITrigger Trigger(string name) => scheduler.GetTrigger(new TriggerKey(name, "TransferToFTPGroup")).GetAwaiter().GetResult();

        [Fact]
        public void StartingSchedulesTheFifteenJobsOfQuartzJobsXml()
        {
            var jobs = scheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup()).GetAwaiter().GetResult();

            Assert.Equal(15, jobs.Count);
            Assert.All(jobs, job => Assert.NotEmpty(scheduler.GetTriggersOfJob(job).GetAwaiter().GetResult()));
            // The two FTP triggers run the same job and differ only in their "onlyFastTrack"
            // value.
            Assert.Equal("true", Trigger("TransferToFTPGroupAllFastrackJobTrigger").JobDataMap.GetString("onlyFastTrack"));
            Assert.Equal("false", Trigger("TransferToFTPGroupAllJobTrigger").JobDataMap.GetString("onlyFastTrack"));
        }

        [Fact]
        public void ResheduleJobMovesTheLiveTriggerAndRewritesItsCronInQuartzJobsXml()
        {
            var file = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "quartz_jobs.xml");
            var original = File.ReadAllText(file);
            try
            {
                // Moves the trigger to 10:45. The live cron below reads seconds, minutes, hours:
                // "0 45 10", with every day of the week, while the file keeps MON-FRI.
                new Managers.ConfigurationManager().ResheduleJob("TransferToFTPJob", "TransferToFTPGroupAllFastrackJobTrigger", "TransferToFTPGroup", 10, 45, "quartz_jobs.xml");

                var trigger = (ICronTrigger)Trigger("TransferToFTPGroupAllFastrackJobTrigger");
                Assert.Equal("0 45 10 ? * *", trigger.CronExpressionString);
                Assert.Equal("true", trigger.JobDataMap.GetString("onlyFastTrack"));
                Assert.Contains("<cron-expression>0 45 10 ? * MON-FRI</cron-expression>", File.ReadAllText(file));
            }
            finally
            {
                // Writes back the file's original text so later starts of the scheduler read the
                // unchanged schedule.
                File.WriteAllText(file, original);
            }
        }
    }
}
