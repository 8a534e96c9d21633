// Host of the business logic's scheduler: starts QuartzJobScheduler, which schedules the jobs of
// quartz_jobs.xml, and stops it on Ctrl+C or at the end of the standard input.
using System;
using System.Threading;
using ElnoLix.BL.Scheduler;

namespace ElnoLix.SchedulerHost
{
    public static class Program
    {
        public static void Main()
        {
            var stopped = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };
            new Thread(() =>
            {
                while (Console.In.ReadLine() != null)
                {
                }

                stopped.Set();
            }) { IsBackground = true }.Start();

            QuartzJobScheduler.Instance.StartJob();
            Console.WriteLine("Scheduler started; Ctrl+C or the end of the input stops it.");
            stopped.Wait();
            QuartzJobScheduler.Instance.StopJob();
        }
    }
}
