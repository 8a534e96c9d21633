// Host of the business logic's scheduler: starts QuartzJobScheduler, which schedules the jobs of
// quartz_jobs.xml, and stops it on Ctrl+C or at the end of the standard input.
using System;
using System.Configuration;
using System.Net;
using System.Net.Security;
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

            // The stand-ins on this machine (moto_server started with -s, the SMTP sink) present self-signed certificates:
            // accept them from loopback addresses (S3 requests) and from the SMTP host when that is a loopback address.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                errors == SslPolicyErrors.None || (sender as HttpWebRequest)?.RequestUri.IsLoopback == true
                || sender is SslStream && IPAddress.TryParse(ConfigurationManager.AppSettings["smptHost"], out var smtpHost) && IPAddress.IsLoopback(smtpHost);

            QuartzJobScheduler.Instance.StartJob();
            Console.WriteLine("Scheduler started; Ctrl+C or the end of the input stops it.");
            stopped.Wait();
            QuartzJobScheduler.Instance.StopJob();
        }
    }
}
