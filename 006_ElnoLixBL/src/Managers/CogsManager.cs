/*
 * Prices each day's batched post items against the Cogs rate table, and reads or edits that table.
 * CreateCurrentCogs takes the post items batched in the 24 hours ending at a given moment and
 * counts them into ten class, weight and envelope groups. For each group it asks a private tier
 * method for the rate that matches that group's volume, and setCurrentCogsFixPrices copies the
 * fixed rates of nineteen other goods types. It saves the resulting CurrentCogs snapshot and then
 * links every item in the window to it. GetCogs, GetCurrentCogs and UpdateCogs give plain read and
 * write access to the rate rows and snapshots through DbContext.
 */
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Model;
using ElnoLix.CommonModels;
using ElnoLix.DL;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace ElnoLix.BL.Managers
{
    /// <summary>
    /// Holds no state of its own besides the logger. Every method reads or writes through
    /// DbContext, so calls on one manager share that context's loaded entities and pending changes.
    /// </summary>
    public class CogsManager : BaseManager
    {
        /// <summary>
        /// Created once in the constructor and not replaced afterwards.
        /// </summary>
        private NLogLogger nLogLogger;

        public CogsManager()
        {

            // GetType().Name gives the runtime type name, so a class deriving from CogsManager
            // logs under its own name rather than this one.
            nLogLogger = new NLogLogger(GetType().Name);
        }

        /// <summary>
        /// Loads every Cogs row into memory first, then maps each row to a CogsModel one at a time.
        /// An empty table gives an empty list, never null.
        /// </summary>
        public List<CogsModel> GetCogs()
        {
            var allCogs = DbContext.Cogs.ToList();
            var mappedCogs = new List<CogsModel>();
            foreach (var cogs in allCogs)
            {
                mappedCogs.Add(Mapper.GetMappedObject<Cogs, CogsModel>(cogs));
            }
            return mappedCogs;
        }

        /// <summary>
        /// Returns the stored snapshots as entity objects, without mapping them to a model.
        /// </summary>
        public List<CurrentCogs> GetCurrentCogs()
        {
            return DbContext.CurrentCogs.ToList();
        }

        /// <summary>
        /// Looks up by Id with FirstOrDefault, so an unknown id passes null on to the mapper.
        /// </summary>
        public CogsModel GetCogs(int id)
        {
            var cogs = DbContext.Cogs.FirstOrDefault(x => x.Id == id);
            return Mapper.GetMappedObject<Cogs, CogsModel>(cogs);
        }

        /// <summary>
        /// Builds one CurrentCogs snapshot for the 24 hours ending at startDate, stores it, and
        /// returns it after saving. When no date is given, the window ends at the current time.
        /// </summary>
        public CurrentCogs CreateCurrentCogs(DateTime? startDate = null)
        {
            // DateTime.Now is local time, so a call without a date uses the server's clock and
            // time zone.
            DateTime currentDate = startDate.HasValue ? startDate.Value : DateTime.Now;
            DateTime yesterday = currentDate.AddDays(-1);
            // The window is open at its start and closed at its end. With an end of 10:00, it
            // takes items batched after 10:00 on the previous day up to and including 10:00, so
            // calls exactly one day apart never take an item twice.
            var allItems = DbContext.PostItems.Where(x => x.BatchedDate <= currentDate && x.BatchedDate > yesterday).ToList();
            // Groups are counted in memory over the loaded list. Up to 100 the envelope decides
            // the group, C5 or C4, compared as exact strings. Above 100 the envelope is ignored
            // and only the weight band counts. A weight of exactly 100 falls in a 0 to 100 group,
            // and 100.5 falls in the 101 to 250 one. Items above 750, items up to 100 in any other
            // envelope, and items in batches of neither class fall in no group but are still
            // linked below.
            var postItemsFirstClass0To100 = allItems.Where(x => x.PostBatch.IsFirstClass && x.Weight <= (decimal)100 && x.Envelope == "C5").Count();
            var postItemsFirstClassLL0To100 = allItems.Where(x => x.PostBatch.IsFirstClass && x.Weight <= (decimal)100 && x.Envelope == "C4").Count();
            var postItemsFirstClassLL101To250 = allItems.Where(x => x.PostBatch.IsFirstClass && x.Weight > (decimal)100 && x.Weight <= (decimal)250).Count();
            var postItemsFirstClassLL251To500 = allItems.Where(x => x.PostBatch.IsFirstClass && x.Weight > (decimal)250 && x.Weight <= (decimal)500).Count();
            var postItemsFirstClassLL501To750 = allItems.Where(x => x.PostBatch.IsFirstClass && x.Weight > (decimal)500 && x.Weight <= (decimal)750).Count();

            // The second-class counts mirror the first-class ones using IsSecondClass. A batch
            // with both flags set would be counted in both sets.
            var postItemsSecondClass0To100 = allItems.Where(x => x.PostBatch.IsSecondClass && x.Weight <= (decimal)100 && x.Envelope == "C5").Count();
            var postItemsSecondClassLL0To100 = allItems.Where(x => x.PostBatch.IsSecondClass && x.Weight <= (decimal)100 && x.Envelope == "C4").Count();
            var postItemsSecondClassLL101To250 = allItems.Where(x => x.PostBatch.IsSecondClass && x.Weight > (decimal)100 && x.Weight <= (decimal)250).Count();
            var postItemsSecondClassLL251To500 = allItems.Where(x => x.PostBatch.IsSecondClass && x.Weight > (decimal)250 && x.Weight <= (decimal)500).Count();
            var postItemsSecondClassLL501To750 = allItems.Where(x => x.PostBatch.IsSecondClass && x.Weight > (decimal)500 && x.Weight <= (decimal)750).Count();

            // The fixed rates go in first. The ten volume-tiered rates are filled in afterwards
            // and touch none of the fields that setCurrentCogsFixPrices sets.
            CurrentCogs currentCogs = new CurrentCogs();

            currentCogs = setCurrentCogsFixPrices(currentCogs);

            // Each group's count picks that group's rate. For example, 600 first-class C5 items up
            // to 100 select From500To749 of the row with GoodsTypeId 10. The stored value is the
            // rate as held in Cogs; the count itself is neither stored nor multiplied in.
            currentCogs.FirstClass0To100g = GetPricePostItemsFirstClass0To100(postItemsFirstClass0To100);
            currentCogs.FirstClassLL0To100g = GetPricePostItemsFirstClassLL0To100(postItemsFirstClassLL0To100);
            currentCogs.FirstClassLL101To250g = GetPricePostItemsFirstClassLL101To250(postItemsFirstClassLL101To250);
            currentCogs.FirstClassLL251To500g = GetPricePostItemsFirstClassLL251To500(postItemsFirstClassLL251To500);
            currentCogs.FirstClassLL501To750g = GetPricePostItemsFirstClassLL501To750(postItemsFirstClassLL501To750);

            currentCogs.SecondClass0To100g = GetPricePostItemsSecondClass0To100(postItemsSecondClass0To100);
            currentCogs.SecondClassLL0To100g = GetPricePostItemsSecondClassLL0To100(postItemsSecondClassLL0To100);
            currentCogs.SecondClassLL101To250g = GetPricePostItemsSecondClassLL101To250(postItemsSecondClassLL101To250);
            currentCogs.SecondClassLL251To500g = GetPricePostItemsSecondClassLL251To500(postItemsSecondClassLL251To500);
            currentCogs.SecondClassLL501To750g = GetPricePostItemsSecondClassLL501To750(postItemsSecondClassLL501To750);


            // Saving before the loop lets currentCogs.Id carry the key of the new row. Linking
            // items before this save would give them an Id the database had not yet assigned.
            DbContext.CurrentCogs.Add(currentCogs);
            DbContext.SaveChanges();

            // Every item in the window is linked, including those that matched no group. A rerun
            // over the same window therefore relinks them to the newer snapshot. Each assignment
            // is saved on its own.
            foreach (var pi in allItems)
            {
                pi.CurrentCogsId = currentCogs.Id;
                DbContext.SaveChanges();
            }

            // The returned entity is the one just stored, with its saved Id.
            return currentCogs;
        }

        /// <summary>
        /// Maps a count of second-class items over 500 up to 750 to a rate from the Cogs row with
        /// GoodsTypeId 19. The count is matched against ten half-open bands, from [0,250) and
        /// [250,500) up to 25000 and over, and the band picks which column is read. That row must
        /// exist, because reading a column of a null result throws.
        /// </summary>
        private decimal? GetPricePostItemsSecondClassLL501To750(int items)
        {
            // Count() never yields a negative number, so this branch takes every count from 0 to
            // 249. An empty group therefore still gets the From1To249 rate.
            if (items < 250)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 19).From1To249;
            }
            else if (items >= 250 && items < 500)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 19).From250To499;
            }
            else if (items >= 500 && items < 750)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 19).From500To749;
            }
            else if (items >= 750 && items < 1000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 19).From750To999;
            }
            else if (items >= 1000 && items < 2000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 19).From1000To1999;
            }
            else if (items >= 2000 && items < 2500)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 19).From2000To2499;
            }
            else if (items >= 2500 && items < 5000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 19).From2500To4999;
            }
            else if (items >= 5000 && items < 10000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 19).From5000To9999;
            }
            else if (items >= 10000 && items < 25000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 19).From10000To24999;
            }
            else if (items >= 25000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 19).From25000;
            }
            else return null;
        }

        /// <summary>
        /// Same banding as the GoodsTypeId 19 lookup, but for second-class items over 250 up to
        /// 500, reading the row with GoodsTypeId 18. Each branch runs its own query, so one call
        /// makes exactly one database read.
        /// </summary>
        private decimal? GetPricePostItemsSecondClassLL251To500(int items)
        {
            if (items < 250)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 18).From1To249;
            }
            else if (items >= 250 && items < 500)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 18).From250To499;
            }
            else if (items >= 500 && items < 750)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 18).From500To749;
            }
            else if (items >= 750 && items < 1000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 18).From750To999;
            }
            else if (items >= 1000 && items < 2000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 18).From1000To1999;
            }
            else if (items >= 2000 && items < 2500)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 18).From2000To2499;
            }
            else if (items >= 2500 && items < 5000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 18).From2500To4999;
            }
            else if (items >= 5000 && items < 10000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 18).From5000To9999;
            }
            else if (items >= 10000 && items < 25000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 18).From10000To24999;
            }
            else if (items >= 25000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 18).From25000;
            }
            else return null;
        }

        /// <summary>
        /// Rate for second-class items over 100 up to 250, from the row with GoodsTypeId 17. Upper
        /// bounds are exclusive, so 2500 items skip the 2000 to 2499 band and read From2500To4999.
        /// </summary>
        private decimal? GetPricePostItemsSecondClassLL101To250(int items)
        {
            if (items < 250)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 17).From1To249;
            }
            else if (items >= 250 && items < 500)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 17).From250To499;
            }
            else if (items >= 500 && items < 750)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 17).From500To749;
            }
            else if (items >= 750 && items < 1000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 17).From750To999;
            }
            else if (items >= 1000 && items < 2000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 17).From1000To1999;
            }
            else if (items >= 2000 && items < 2500)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 17).From2000To2499;
            }
            else if (items >= 2500 && items < 5000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 17).From2500To4999;
            }
            else if (items >= 5000 && items < 10000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 17).From5000To9999;
            }
            else if (items >= 10000 && items < 25000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 17).From10000To24999;
            }
            else if (items >= 25000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 17).From25000;
            }
            else return null;
        }

        /// <summary>
        /// Rate for second-class C4 items up to 100, from the row with GoodsTypeId 16. The top band
        /// is open-ended: 25000 items or any larger count read From25000.
        /// </summary>
        private decimal? GetPricePostItemsSecondClassLL0To100(int items)
        {
            if (items < 250)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 16).From1To249;
            }
            else if (items >= 250 && items < 500)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 16).From250To499;
            }
            else if (items >= 500 && items < 750)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 16).From500To749;
            }
            else if (items >= 750 && items < 1000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 16).From750To999;
            }
            else if (items >= 1000 && items < 2000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 16).From1000To1999;
            }
            else if (items >= 2000 && items < 2500)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 16).From2000To2499;
            }
            else if (items >= 2500 && items < 5000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 16).From2500To4999;
            }
            else if (items >= 5000 && items < 10000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 16).From5000To9999;
            }
            else if (items >= 10000 && items < 25000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 16).From10000To24999;
            }
            else if (items >= 25000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 16).From25000;
            }
            else return null;
        }

        /// <summary>
        /// Rate for second-class C5 items up to 100, from the row with GoodsTypeId 15. Counts of 0
        /// and of 249 both read From1To249, while 250 moves to From250To499.
        /// </summary>
        private decimal? GetPricePostItemsSecondClass0To100(int items)
        {
            if (items < 250)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 15).From1To249;
            }
            else if (items >= 250 && items < 500)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 15).From250To499;
            }
            else if (items >= 500 && items < 750)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 15).From500To749;
            }
            else if (items >= 750 && items < 1000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 15).From750To999;
            }
            else if (items >= 1000 && items < 2000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 15).From1000To1999;
            }
            else if (items >= 2000 && items < 2500)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 15).From2000To2499;
            }
            else if (items >= 2500 && items < 5000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 15).From2500To4999;
            }
            else if (items >= 5000 && items < 10000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 15).From5000To9999;
            }
            else if (items >= 10000 && items < 25000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 15).From10000To24999;
            }
            else if (items >= 25000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 15).From25000;
            }
            else return null;
        }

        /// <summary>
        /// Rate for first-class items over 500 up to 750, from the row with GoodsTypeId 14. For
        /// example, 9999 items read From5000To9999, while 10000 move to From10000To24999.
        /// </summary>
        private decimal? GetPricePostItemsFirstClassLL501To750(int items)
        {
            if (items < 250)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 14).From1To249;
            }
            else if (items >= 250 && items < 500)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 14).From250To499;
            }
            else if (items >= 500 && items < 750)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 14).From500To749;
            }
            else if (items >= 750 && items < 1000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 14).From750To999;
            }
            else if (items >= 1000 && items < 2000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 14).From1000To1999;
            }
            else if (items >= 2000 && items < 2500)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 14).From2000To2499;
            }
            else if (items >= 2500 && items < 5000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 14).From2500To4999;
            }
            else if (items >= 5000 && items < 10000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 14).From5000To9999;
            }
            else if (items >= 10000 && items < 25000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 14).From10000To24999;
            }
            else if (items >= 25000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 14).From25000;
            }
            else return null;
        }

        /// <summary>
        /// Rate for first-class items over 250 up to 500, from the row with GoodsTypeId 13. Only
        /// the first row found with that id is used; any other row sharing it is ignored.
        /// </summary>
        private decimal? GetPricePostItemsFirstClassLL251To500(int items)
        {
            if (items < 250)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 13).From1To249;
            }
            else if (items >= 250 && items < 500)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 13).From250To499;
            }
            else if (items >= 500 && items < 750)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 13).From500To749;
            }
            else if (items >= 750 && items < 1000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 13).From750To999;
            }
            else if (items >= 1000 && items < 2000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 13).From1000To1999;
            }
            else if (items >= 2000 && items < 2500)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 13).From2000To2499;
            }
            else if (items >= 2500 && items < 5000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 13).From2500To4999;
            }
            else if (items >= 5000 && items < 10000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 13).From5000To9999;
            }
            else if (items >= 10000 && items < 25000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 13).From10000To24999;
            }
            else if (items >= 25000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 13).From25000;
            }
            else return null;
        }

        /// <summary>
        /// Rate for first-class items over 100 up to 250, from the row with GoodsTypeId 12. For
        /// example, 750 items read From750To999, because the band below ends before 750.
        /// </summary>
        private decimal? GetPricePostItemsFirstClassLL101To250(int items)
        {
            if (items < 250)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 12).From1To249;
            }
            else if (items >= 250 && items < 500)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 12).From250To499;
            }
            else if (items >= 500 && items < 750)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 12).From500To749;
            }
            else if (items >= 750 && items < 1000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 12).From750To999;
            }
            else if (items >= 1000 && items < 2000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 12).From1000To1999;
            }
            else if (items >= 2000 && items < 2500)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 12).From2000To2499;
            }
            else if (items >= 2500 && items < 5000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 12).From2500To4999;
            }
            else if (items >= 5000 && items < 10000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 12).From5000To9999;
            }
            else if (items >= 10000 && items < 25000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 12).From10000To24999;
            }
            else if (items >= 25000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 12).From25000;
            }
            else return null;
        }

        /// <summary>
        /// Rate for first-class C4 items up to 100, from the row with GoodsTypeId 11. The parameter
        /// is the group's count, banded exactly as in the other tier methods.
        /// </summary>
        private decimal? GetPricePostItemsFirstClassLL0To100(int postItemsFirstClassLL0To100)
        {
            if (postItemsFirstClassLL0To100 < 250)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 11).From1To249;
            }
            else if (postItemsFirstClassLL0To100 >= 250 && postItemsFirstClassLL0To100 < 500)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 11).From250To499;
            }
            else if (postItemsFirstClassLL0To100 >= 500 && postItemsFirstClassLL0To100 < 750)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 11).From500To749;
            }
            else if (postItemsFirstClassLL0To100 >= 750 && postItemsFirstClassLL0To100 < 1000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 11).From750To999;
            }
            else if (postItemsFirstClassLL0To100 >= 1000 && postItemsFirstClassLL0To100 < 2000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 11).From1000To1999;
            }
            else if (postItemsFirstClassLL0To100 >= 2000 && postItemsFirstClassLL0To100 < 2500)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 11).From2000To2499;
            }
            else if (postItemsFirstClassLL0To100 >= 2500 && postItemsFirstClassLL0To100 < 5000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 11).From2500To4999;
            }
            else if (postItemsFirstClassLL0To100 >= 5000 && postItemsFirstClassLL0To100 < 10000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 11).From5000To9999;
            }
            else if (postItemsFirstClassLL0To100 >= 10000 && postItemsFirstClassLL0To100 < 25000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 11).From10000To24999;
            }
            else if (postItemsFirstClassLL0To100 >= 25000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 11).From25000;
            }
            else return null;
        }

        /// <summary>
        /// Rate for first-class C5 items up to 100, from the row with GoodsTypeId 10. For example,
        /// 2000 items read From2000To2499, and 1999 items read From1000To1999.
        /// </summary>
        private decimal? GetPricePostItemsFirstClass0To100(int postItemsFirstClass0To100)
        {
            if (postItemsFirstClass0To100 < 250)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 10).From1To249;
            }
            else if (postItemsFirstClass0To100 >= 250 && postItemsFirstClass0To100 < 500)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 10).From250To499;
            }
            else if (postItemsFirstClass0To100 >= 500 && postItemsFirstClass0To100 < 750)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 10).From500To749;
            }
            else if (postItemsFirstClass0To100 >= 750 && postItemsFirstClass0To100 < 1000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 10).From750To999;
            }
            else if (postItemsFirstClass0To100 >= 1000 && postItemsFirstClass0To100 < 2000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 10).From1000To1999;
            }
            else if (postItemsFirstClass0To100 >= 2000 && postItemsFirstClass0To100 < 2500)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 10).From2000To2499;
            }
            else if (postItemsFirstClass0To100 >= 2500 && postItemsFirstClass0To100 < 5000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 10).From2500To4999;
            }
            else if (postItemsFirstClass0To100 >= 5000 && postItemsFirstClass0To100 < 10000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 10).From5000To9999;
            }
            else if (postItemsFirstClass0To100 >= 10000 && postItemsFirstClass0To100 < 25000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 10).From10000To24999;
            }
            else if (postItemsFirstClass0To100 >= 25000)
            {
                return DbContext.Cogs.FirstOrDefault(x => x.GoodsTypeId == 10).From25000;
            }
            else return null;
        }

        /// <summary>
        /// Copies the Fixed column of nineteen goods types into the snapshot, ids 1 to 9 and 20 to
        /// 29, and returns the same object it was given. It loads all Cogs rows once and searches
        /// them in memory. Every one of these ids must have a row; otherwise reading Fixed throws a
        /// NullReferenceException before anything is saved.
        /// </summary>
        private CurrentCogs setCurrentCogsFixPrices(CurrentCogs currentCogs)
        {
            var allCogs = DbContext.Cogs.ToList();
            // PaperStandard through BRE take ids 1 to 9 in order.
            currentCogs.PaperStandard = allCogs.FirstOrDefault(x => x.GoodsTypeId == 1).Fixed;
            currentCogs.PaperCustom = allCogs.FirstOrDefault(x => x.GoodsTypeId == 2).Fixed;
            currentCogs.PrintingBlack = allCogs.FirstOrDefault(x => x.GoodsTypeId == 3).Fixed;
            currentCogs.PrintingColour = allCogs.FirstOrDefault(x => x.GoodsTypeId == 4).Fixed;
            currentCogs.BlackClick = allCogs.FirstOrDefault(x => x.GoodsTypeId == 5).Fixed;
            currentCogs.C5Envelope = allCogs.FirstOrDefault(x => x.GoodsTypeId == 6).Fixed;
            currentCogs.C4Envelope = allCogs.FirstOrDefault(x => x.GoodsTypeId == 7).Fixed;
            currentCogs.DRE = allCogs.FirstOrDefault(x => x.GoodsTypeId == 8).Fixed;
            currentCogs.BRE = allCogs.FirstOrDefault(x => x.GoodsTypeId == 9).Fixed;

            // Ids 20 to 24 fill the EUR fields and ids 25 to 29 the RoW fields, in the same weight
            // order. These take only Fixed, with no volume tiering.
            currentCogs.EUR0To20g = allCogs.FirstOrDefault(x => x.GoodsTypeId == 20).Fixed;
            currentCogs.EUR21To100g = allCogs.FirstOrDefault(x => x.GoodsTypeId == 21).Fixed;
            currentCogs.EURLL100To260g = allCogs.FirstOrDefault(x => x.GoodsTypeId == 22).Fixed;
            currentCogs.EURLL260To500g = allCogs.FirstOrDefault(x => x.GoodsTypeId == 23).Fixed;
            currentCogs.EURLL500To760g = allCogs.FirstOrDefault(x => x.GoodsTypeId == 24).Fixed;

            currentCogs.RoW0To20g = allCogs.FirstOrDefault(x => x.GoodsTypeId == 25).Fixed;
            currentCogs.RoW21To100g = allCogs.FirstOrDefault(x => x.GoodsTypeId == 26).Fixed;
            currentCogs.RoWLL100To260g = allCogs.FirstOrDefault(x => x.GoodsTypeId == 27).Fixed;
            currentCogs.RoWLL260To500g = allCogs.FirstOrDefault(x => x.GoodsTypeId == 28).Fixed;
            currentCogs.RoWLL500To760g = allCogs.FirstOrDefault(x => x.GoodsTypeId == 29).Fixed;

            return currentCogs;
        }

        /// <summary>
        /// Overwrites every editable column of one Cogs row with the model's values, then saves.
        /// Later CreateCurrentCogs calls pick up the new rates, while snapshots already stored keep
        /// the values copied into them.
        /// </summary>
        public void UpdateCogs(EditCogsModel model)
        {

            // model.Id must name an existing row; otherwise cogs is null and the first assignment
            // throws before anything is saved.
            var cogs = DbContext.Cogs.FirstOrDefault(x => x.Id == model.Id);


            // Changing the goods type moves this row to a different lookup, because
            // CreateCurrentCogs finds rates only by GoodsTypeId. Two rows with the same id leave
            // only the first found in use, and an id left with no row makes that lookup throw.
            cogs.GoodsTypeId = (int)model.GoodsType;
            cogs.MaxNumberSheets = model.MaxNumberSheets;
            cogs.Fixed = model.Fixed;
            cogs.From1To249 = model.From1To249;
            cogs.From250To499 = model.From250To499;
            cogs.From500To749 = model.From500To749;
            cogs.From750To999 = model.From750To999;
            cogs.From1000To1999 = model.From1000To1999;
            cogs.From2000To2499 = model.From2000To2499;
            cogs.From2500To4999 = model.From2500To4999;
            cogs.From5000To9999 = model.From5000To9999;
            cogs.From10000To24999 = model.From10000To24999;
            cogs.From25000 = model.From25000;

            // One SaveChanges commits all the column changes together.
            DbContext.SaveChanges();

        }
    }
}
