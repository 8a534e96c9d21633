/*
 * Quartz job that clears the Recipient of each post item created more than DeleteAfterDays ago and
 * saves the change through the DbContext of PostManager. Items whose Recipient is already null are
 * filtered out, so a rerun only touches new candidates.
 */
namespace ElnoLix.BL.Scheduler.Jobs
{
    using DL.Entities;
    using Loggers;
    using Managers;
    using Quartz;
    using Elmah;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;

    [DisallowConcurrentExecution]
    public class DeletePostItemFieldsJob : IJob
    {
        private readonly PostManager postManager;
        private readonly NLogLogger logger;
        private readonly int deleteAfterDays = Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["DeleteAfterDays"]);

        public DeletePostItemFieldsJob()
        {
            postManager = new PostManager();
            logger = new NLogLogger("joblog");
        }

        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            try
            {
                logger.LogInfo("start " + GetType().Name);

                // The cutoff is in UTC. With DeleteAfterDays at 30, an item created 31 days before
                // the run qualifies, and one created 29 days before does not.
                var date = DateTime.UtcNow.AddDays(-deleteAfterDays);

                List<PostItemBase> processList = postManager.GetAllPostItems().Where(i => i.CreatedDate < date && i.Recipient != null).ToList();
                foreach (var post in processList)
                {
                    post.Recipient = null;
                }

                // One SaveChanges call writes every cleared recipient. If it throws, the catch
                // logs the error and nothing is retried in this run.
                postManager.DbContext.SaveChanges();

                logger.LogInfo("end " + GetType().Name);
            }
            catch (Exception exc)
            {
                //log to elmah
                ErrorLog.GetDefault(null).Log(new Error(exc));

                logger.LogError(GetType().Name + " end with error - " + exc.Message);
            }
        }
    }
}
