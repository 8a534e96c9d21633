/*
 * Shared base for the managers. Each instance owns a database context, either new or passed in,
 * and an AutoMapper wrapper with its mappings registered. On top of these it serves the
 * configuration row as a model, caching it after the first successful read, and builds the
 * eight-date holiday list from it. It also offers working-day arithmetic that skips weekends and
 * those holidays, and records post item status changes, saving each one at once.
 */
using ElnoLix.BL.Mapper;
using ElnoLix.BL.Model;
using ElnoLix.DL;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElnoLix.BL.Managers
{
    public class BaseManager
    {
        private ElnoLixContext dbContext;
        private ElnoLixAutoMapper mapper;
        private ConfigurationModel configurationSetting;
        /// <summary>
        /// Each manager built this way opens its own context, so entities loaded by one manager are
        /// not tracked by another.
        /// </summary>
        public BaseManager()
        {
            dbContext = new ElnoLixContext();
            mapper = new ElnoLixAutoMapper();
            mapper.RegisterMappings();
        }

        /// <summary>
        /// Lets the caller supply the context, for instance to share one across several managers.
        /// </summary>
        public BaseManager(ElnoLixContext elnoLixContext)
        {
            dbContext = elnoLixContext;
            mapper = new ElnoLixAutoMapper();
            mapper.RegisterMappings();
        }

        public ElnoLixContext DbContext
        {
            get { return dbContext; }
        }
        public ElnoLixAutoMapper Mapper
        {
            get { return mapper; }
        }

        public ConfigurationModel ConfigurationSetting
        {
            get
            {
                // The mapped model is kept for the life of this instance, so later edits to the
                // configuration row are not seen through it.
                if (configurationSetting == null)
                {
                    var configuration = DbContext.Configurations.FirstOrDefault();
                    // The default model below is returned without being stored, so each access
                    // repeats the query until a row exists. All eight holidays in it are today, so
                    // today counts as a holiday under these defaults.
                    if (configuration == null)
                    {
                        //Instance of configuration setting with default configuration values
                        return new ConfigurationModel()
                        {
                            RoyalMailPickUpTime = new TimeSpan(9, 0, 0),
                            RoyalMailStatus = 1,
                            BalanceWarningPercentage = 10,
                            EarlyCutOffTime = new TimeSpan(12, 0, 00),
                            MidCutOffTime = new TimeSpan(14, 0, 00),
                            LateCutOffTime = new TimeSpan(16, 0, 00),
                            DefaultPostTrayWaitingMin = 30,
                            DeleteDocsAfterXdaysInApp = 30,
                            ServerStatus = 1,
                            MaxNumberOfSheetDuplex = 50,
                            MaxNumberOfSheetSimplex = 50,
                            PostroomStatus = 1,
                            VAT = 4,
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
                            DirectMailTip = "Hello"
                        };
                    }
                    configurationSetting = Mapper.GetMappedObject<Configuration, ConfigurationModel>(configuration);
                }
                return configurationSetting;
            }
        }

        public List<DateTime> Holidays
        {
            get
            {
                var configurations = ConfigurationSetting;
                List<DateTime> result = new List<DateTime>();
                // The list holds Holiday1 to Holiday8 in order, and duplicate dates are kept.
                if (configurations != null)
                {
                    result.Add(configurations.Holiday1);
                    result.Add(configurations.Holiday2);
                    result.Add(configurations.Holiday3);
                    result.Add(configurations.Holiday4);
                    result.Add(configurations.Holiday5);
                    result.Add(configurations.Holiday6);
                    result.Add(configurations.Holiday7);
                    result.Add(configurations.Holiday8);
                }
                return result;
            }

        }

        public bool IsHoliday(List<DateTime> holidays, DateTime date)
        {
            // Only month and day are compared, so each holiday recurs every year: 25 December 2020
            // also matches 25 December 2024.
            return holidays.Any(x => x.Month == date.Month && x.Day == date.Day);
        }

        public bool IsWeekEnd(DateTime date)
        {
            return date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;
        }

        public bool IsWorkingDay(List<DateTime> holidays, DateTime date)
        {
            return !IsWeekEnd(date) && !IsHoliday(holidays, date);
        }

        /// <summary>
        /// The start day counts as the first working day. From a Friday with days 2, step one keeps
        /// Friday, and step two moves to Saturday and skips on to Monday. With days 1 the result is
        /// the date itself, or the next working day if the date is a weekend or holiday. With days
        /// 0 or less the date comes back unchanged.
        /// </summary>
        public DateTime GetNextWorkingDay(List<DateTime> holidays, DateTime date, int days)
        {
            for (int i = 1; i <= days; i++)
            {
                if (i != 1)
                {
                    date = date.AddDays(1);
                }
                while (IsHoliday(holidays, date) || IsWeekEnd(date))
                {
                    date = date.AddDays(1);
                }
            }
            return date;
        }

        /// <summary>
        /// Mirrors GetNextWorkingDay, walking backwards. From a Monday with days 2, the first step
        /// moves to Sunday and skips back to Friday, and the last step keeps Friday because it is a
        /// working day.
        /// </summary>
        public DateTime GetPrevWorkingDay(List<DateTime> holidays, DateTime date, int days)
        {
            for (int i = days; i >= 1; i--)
            {
                if (i != 1)
                {
                    date = date.AddDays(-1);
                }
                while (IsHoliday(holidays, date) || IsWeekEnd(date))
                {
                    date = date.AddDays(-1);
                }
            }
            return date;
        }

        /// <summary>
        /// The time part is dropped: 15 March 2021 at 10:30 gives 1 March 2021 at midnight.
        /// </summary>
        public DateTime FirstDayOfMonth(DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, 1);
        }

        public void AddPostHistory(int postItemId, PostStatusTypes newStatus)
        {
            var postStatus = new PostStatusHistory
            {
                PostItemId = postItemId,
                StatusId = (int)newStatus,
                CreatedDate = DateTime.UtcNow
            };

            // Saving at once also writes any other changes this context is tracking.
            dbContext.PostStatusHistory.Add(postStatus);
            dbContext.SaveChanges();
        }
    }
}
