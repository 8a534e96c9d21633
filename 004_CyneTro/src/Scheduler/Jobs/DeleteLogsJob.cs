/*
 * Quartz job that removes old log files. It loads the log4net settings, finds the rolling file
 * appender's folder, and passes that folder to LogFileCleanupTask.CleanUp with a cutoff date. Any
 * exception, including the one thrown when no log repository exists, is logged and swallowed, and
 * the job always returns a completed task.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using ElnoLix.Utilities.Logs;
using Quartz;
using System;
using System.Threading.Tasks;
using System.Linq;

namespace CyneTro.Scheduler.Jobs
{
    internal class DeleteLogsJob : BaseJob, IJob
    {
        public DeleteLogsJob() : base(typeof(DeleteLogsJob))
        {
        }
        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                XmlConfigurator.Configure();
                string LogFilePath = string.Empty;

                DateTime dateTime = DateTime.Now.Date;

                // Get repository from which you want to retrieve appenders
                var repository = LogManager.GetAllRepositories().FirstOrDefault();

                // Get the first rolling file appender configured in repository
                var fileAppender = repository.GetAppenders().Where(x=> x.GetType() == typeof(RollingFileAppender)).FirstOrDefault();

                // The match above compares exact types, so a subclass of RollingFileAppender is
                // not found and the cleanup is skipped.
                if (fileAppender != null)
                {
                    var fileAppenderRoll = fileAppender as RollingFileAppender;

                    LogFilePath = System.IO.Path.GetDirectoryName(fileAppenderRoll.File);
                    // MaxSizeRollBackups is used as a day count: with 7, the cutoff is midnight
                    // today minus 7 days.
                    LogFileCleanupTask.CleanUp(LogFilePath, dateTime.AddDays(-1 * fileAppenderRoll.MaxSizeRollBackups));
                }

            }
            catch (Exception ex)
            {
                logger.Error($"Something went wrong when trying to clean old log files.", ex);
            }
            return Task.CompletedTask;
        }
    }
}
