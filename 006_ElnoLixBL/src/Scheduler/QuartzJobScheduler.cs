/*
 * Lazily created, process-wide wrapper around one Quartz scheduler. The constructor copies
 * settings from QuartzSettings into a NameValueCollection, builds the scheduler through
 * StdSchedulerFactory and attaches a QuartzSchedulerListener. If any of that throws, the error is
 * logged and the scheduler stays null. Callers go through Instance, then StartJob to begin firing
 * triggers, then StopJob or Dispose to shut down. With a null scheduler, start and stop just log
 * and return.
 */
using ElnoLix.BL.Loggers;
using Quartz;
using Quartz.Impl;
using System;
using System.Collections.Specialized;

namespace ElnoLix.BL.Scheduler
{
    public sealed class QuartzJobScheduler : IDisposable
    {
        /// <summary>
        /// Because the field is volatile, a thread that sees a non-null instance outside the lock
        /// also sees it fully constructed.
        /// </summary>
        private static volatile QuartzJobScheduler instance;
        private static object syncRoot = new object();

        private readonly ISchedulerFactory schedulerFactory;
        private readonly IScheduler scheduler;

        private NLogLogger logger;

        public QuartzJobScheduler()
        {
            logger = new NLogLogger("joblog");

            try
            {
                NameValueCollection properties = new NameValueCollection();
                properties[QuartzConfiguration.QUARTZ_INSTANCE_NAME] = QuartzSettings.InstanceName;
                properties[QuartzConfiguration.QUARTZ_SIMPLE_THREADPOOL_TYPE] = QuartzSettings.ThreadPoolType;
                properties[QuartzConfiguration.QUARTZ_THREADPOOL_THREADCOUNT] = QuartzSettings.ThreadCount;
                properties[QuartzConfiguration.QUARTZ_THREADPOOL_THREADPRIORITY] = QuartzSettings.ThreadPriority;
                properties[QuartzConfiguration.QUARTZ_XMLPLUGIN_TYPE] = QuartzSettings.XmlPluginType;
                properties[QuartzConfiguration.QUARTZ_XMLFILENAME] = QuartzSettings.XmlFileName;

                schedulerFactory = new StdSchedulerFactory(properties);
                // GetAwaiter().GetResult() blocks until the scheduler exists and rethrows the
                // original exception rather than an AggregateException.
                scheduler = schedulerFactory.GetScheduler().GetAwaiter().GetResult();
                scheduler.ListenerManager.AddSchedulerListener(new QuartzSchedulerListener());
            }
            catch (Exception exc)
            {
                logger.LogError("Error initializing the scheduler. Please check the configuration.", exc);
            }
        }

        public static QuartzJobScheduler Instance
        {
            get
            {
                // The unlocked check skips locking once the instance exists. The second check
                // inside the lock stops two threads that both saw null from each building a
                // scheduler.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new QuartzJobScheduler();
                        }
                        return instance;
                    }
                }
                else
                {
                    return instance;
                }
            }
        }

        public IScheduler SchedulerInstance
        {
            get
            {
                return scheduler;
            }
        }

        /// <summary>
        /// Start the job based on the config settings
        /// </summary>
        public void StartJob()
        {
            if (scheduler == null)
            {
                logger.LogError("Error starting the scheduler. The scheduler was not initialized properly.");
                return;
            }

            try
            {
                // On failure the error is logged and rethrown, so the caller learns the scheduler
                // did not start.
                scheduler.Start().GetAwaiter().GetResult();
            }
            catch (Exception exc)
            {
                logger.LogError("Error initializing the scheduler. Please check the configuration.", exc);
                throw;
            }
        }

        /// <summary>
        /// Stop the job
        /// </summary>
        public void StopJob()
        {
            if (scheduler == null)
            {
                logger.LogError("Error starting the scheduler. The scheduler was not initialized properly.");
                return;
            }

            try
            {
                // Shutdown() does not wait for running jobs to finish, and the catch passes any
                // exception on unchanged.
                scheduler.Shutdown().GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                throw;
            }
        }


        public void Dispose()
        {
            // Does the same shutdown as StopJob, but writes no log when the scheduler is null.
            if (scheduler != null)
            {
                scheduler.Shutdown().GetAwaiter().GetResult();
            }
        }
    }
}
