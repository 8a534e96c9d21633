/*
 * Serves and stores application settings, picks envelopes, and moves scheduled job times. Settings
 * are kept as one configuration row: reads fall back to built-in defaults when no row exists, and
 * saves replace the row while carrying over its barcode and quantity settings. Envelope selection
 * maps a page count to the smallest envelope that holds the resulting sheets, with the "EM"
 * envelope handled apart. Rescheduling changes a live Quartz trigger first and then writes the
 * same hour and minute into the cron expression of the job XML file, with failures logged and not
 * rethrown.
 */
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Mapper;
using ElnoLix.BL.Model;
using ElnoLix.BL.Scheduler;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Helper;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Xml;

namespace ElnoLix.BL.Managers
{
    public class ConfigurationManager : BaseManager, Contracts.IConfigurationManager
    {
        private NLogLogger logger;

        public ConfigurationManager()
        {
            logger = new NLogLogger("Configlog");
        }

        public ConfigurationModel GetConfigSetting()
        {
            // Only the first row is read, so the settings behave as a single record.
            Configuration config = DbContext.Configurations.FirstOrDefault();
            if (config == null)
            {
                // These defaults are returned without being saved, so they stay unstored until a
                // caller passes a model to Save.
                return new ConfigurationModel
                {
                    RoyalMailPickUpTime = new TimeSpan(9, 0, 0),
                    RoyalMailStatus = 1,
                    BalanceWarningPercentage = 10,
                    EarlyCutOffTime = new TimeSpan(12, 0, 0),
                    MidCutOffTime = new TimeSpan(14, 0, 0),
                    LateCutOffTime = new TimeSpan(16, 0, 0),
                    DefaultPostTrayWaitingMin = 30,
                    DeleteDocsAfterXdaysInApp = 30,
                    ServerStatus =1,
                    MaxNumberOfSheetDuplex = 50,
                    MaxNumberOfSheetSimplex = 50,
                    PostroomStatus = 1,
                    VAT =(decimal) 4,
                    Holiday1 = DateTime.Today.Date,
                    Holiday2 = DateTime.Today.Date,
                    Holiday3 = DateTime.Today.Date,
                    Holiday4 = DateTime.Today.Date,
                    Holiday5 = DateTime.Today.Date,
                    Holiday6 = DateTime.Today.Date,
                    Holiday7 = DateTime.Today.Date,
                    Holiday8 = DateTime.Today.Date,
                    PostTrayMaxDaysHeld = 20,
                    RetryPeriodUploadingOpus = 36,
                    DirectMailTip = "Hello",
                    BusinessPurposesOnlyNotificationText = "Hey there!<br />It looks like you're registering using a consumer email address. Just so you know, Elnolix is for business users only, so feel free to look around but we do need you to check the box below to confirm your usage is for business purposes only.",
                    MaxBatchSize = 600,
                    MailMergeChunkSize = 100,
                };
            }
            else
                    return Mapper.GetMappedObject<Configuration, ConfigurationModel>(config);
        }

        public void Save(ConfigurationModel model)
        {            
            // Saving replaces the stored row instead of editing it: the mapped entity is inserted
            // as new after the old row is removed.
            Configuration config = Mapper.GetMappedObject<ConfigurationModel, Configuration>(model);
            Configuration dbEntity = DbContext.Configurations.FirstOrDefault();
            var quantityConfigs = new List<QuantityConfig>();
            if (dbEntity != null)
            {
                // The barcode config and quantity configs are copied from the old row so they
                // survive the replacement.
                config.DocumentIntegrityBarcodeConfig = dbEntity.DocumentIntegrityBarcodeConfig;
                quantityConfigs = dbEntity.QuantityConfigs.ToList();
                DbContext.Configurations.Remove(dbEntity);                
            }
            // With no existing row, the new configuration gets an empty quantity list.
            config.QuantityConfigs = quantityConfigs;
            DbContext.Configurations.Add(config);
            // Removal and insertion are committed together by this one SaveChanges call.
            DbContext.SaveChanges();
        }

        public bool IsValidPostTrayMaxDaysHeld(int postTrayMaxDaysHeld, out int minArchivedLength)
        {
            // Takes the smallest archive length across all packages' specs. With lengths 30 and 60
            // the minimum is 30, so 20 is valid and 31 is not. With no packages, DefaultIfEmpty
            // gives 0 and only values of 0 or below pass.
            minArchivedLength = DbContext.Packages.Include(y => y.PackageSpec).Select(x => x.PackageSpec.ArchiveLengthDays).DefaultIfEmpty(0).Min();
            return postTrayMaxDaysHeld <= minArchivedLength;
        }

        public EnvelopeModel GetEnvelopeConfiguration(int pages, bool isDuplex, bool isEasyMailer)
        {
            //get easy mailer info
            if(isEasyMailer)
            {
                // The easy mailer envelope is found by the name "EM" alone and the page count is
                // ignored; null comes back if it is absent.
                var easyMailerConfig = DbContext.Envelopes.FirstOrDefault(x => x.Name == "EM");
                if (easyMailerConfig != null)
                {
                    return Mapper.GetMappedObject<Envelope, EnvelopeModel>(easyMailerConfig);
                }
                return null;
            }
            // Duplex sheets are pages divided by two, rounded up: 5 pages give 2 + 1 = 3 sheets,
            // while simplex 5 pages give 5 sheets.
            var sheets = isDuplex ? (pages / 2) + (pages % 2) : pages;
            // Picks the smallest envelope, other than "EM", whose MaxSheets covers the sheet
            // count; null if none is large enough.
            var envelope = DbContext.Envelopes
                .Where(e => e.Name != "EM" && e.MaxSheets >= sheets)
                .OrderBy(e => e.MaxSheets)
                .FirstOrDefault();
            if (envelope != null)
            {
                return Mapper.GetMappedObject<Envelope, EnvelopeModel>(envelope);
            }
            return null;
        }

        public IEnumerable<EnvelopeModel> GetEnvelopeConfigurations()
        {
            // Unlike the selection above, this returns every envelope, "EM" included.
            return DbContext.Envelopes.To<EnvelopeModel>();
        }

        public void ResheduleJob(string job, string trigger, string group, int hours, int minutes, string xml)
        {
            try
            {
            IScheduler scheduler = QuartzJobScheduler.Instance.SchedulerInstance;
            // The async Quartz calls are blocked on synchronously. If no trigger has this key,
            // reading its Key throws and the catch below handles it.
            ITrigger oldTrigger = scheduler.GetTrigger(new TriggerKey(trigger, group)).GetAwaiter().GetResult();
            ITrigger newTrigger = GetNewTrigger(job, trigger, group, hours, minutes);               

            // The new trigger keeps the old name and group, so it takes the old trigger's place
            // for the same job.
            scheduler.RescheduleJob(oldTrigger.Key, newTrigger).GetAwaiter().GetResult();

            //change in config xml
            XmlDocument doc = new XmlDocument();
            string pathFile = FileHelper.GetFilePath(xml);
            doc.Load(pathFile);
            XmlNode root = doc.DocumentElement;
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);

            // The XPath needs this prefix because the file's elements sit in the Quartz
            // job-scheduling namespace.
            nsmgr.AddNamespace("ns", "http://quartznet.sourceforge.net/JobSchedulingData");

            // Selects the cron expression of the cron trigger whose name equals the trigger
            // argument, which is inserted directly into the query text.
            XmlNode schedTime = root.SelectSingleNode(string.Format("ns:schedule/ns:trigger/ns:cron[ns:name = '{0}']/ns:cron-expression", trigger), nsmgr);
            // Quartz cron fields start with seconds, minutes and hours, so indexes 1 and 2 are
            // overwritten. "0 30 9 * * ?" with hours 14 and minutes 5 becomes "0 5 14 * * ?".
            var schedTimeArray = schedTime.InnerText.Split(' ');
            schedTimeArray[1] = minutes.ToString();
            schedTimeArray[2] = hours.ToString();
            schedTime.InnerText = String.Join(" ", schedTimeArray);
            doc.Save(pathFile);

            logger.LogInfo($"Trigger updated - {job}|{trigger}|{group}|{hours}|{minutes}");
            }
            catch(Exception ex)
            {
                // Any failure, such as a missing trigger, file or node, is only logged. If it
                // happens after rescheduling, the live schedule and the file can disagree.
                logger.LogError($"Trigger cannot be updated - {job}|{trigger}|{group}|{hours}|{minutes}|{ex.Message}", ex);
            }
        }

        public void UpdateBatchConfig(int id, int quantity)
        {
            var batchConfig = DbContext.QuantityConfigs.FirstOrDefault(c => c.Id == id);
            // An unknown id is ignored without any signal to the caller.
            if (batchConfig == null)
            {
                return;
            }
            batchConfig.Quantity = quantity;
            batchConfig.UpdatedDate = DateTime.UtcNow;
            DbContext.SaveChanges();
        }

        #region private methods

        /// <summary>
        /// Builds a daily trigger at hours:minutes with the given identity. The two FTP transfer
        /// triggers also carry an onlyFastTrack flag, set to "false" for the all-jobs trigger and
        /// "true" for the fast-track trigger; other triggers carry no job data.
        /// </summary>
        private static ITrigger GetNewTrigger(string job, string trigger, string group, int hours, int minutes)
        {
            switch (trigger)
            {
                case "TransferToFTPGroupAllJobTrigger":
                    return TriggerBuilder.Create()
                        .WithIdentity(trigger, group)
                        .WithSchedule(CronScheduleBuilder.DailyAtHourAndMinute(hours, minutes))
                        .UsingJobData("onlyFastTrack", "false")
                        .ForJob(job, group)
                        .Build();
                case "TransferToFTPGroupAllFastrackJobTrigger":
                    return TriggerBuilder.Create()
                        .WithIdentity(trigger, group)
                        .WithSchedule(CronScheduleBuilder.DailyAtHourAndMinute(hours, minutes))
                        .UsingJobData("onlyFastTrack", "true")
                        .ForJob(job, group)
                        .Build();
                default:
                    return TriggerBuilder.Create()
                        .WithIdentity(trigger, group)
                        .WithSchedule(CronScheduleBuilder.DailyAtHourAndMinute(hours, minutes))
                        .ForJob(job, group)
                        .Build();
            }
        }

        #endregion private methods
    }
}
