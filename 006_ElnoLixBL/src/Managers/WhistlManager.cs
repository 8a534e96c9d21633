/*
 * Produces two daily delivery files from the TNTRecords collected on the current UTC date. The
 * first is a quoted, comma-separated .tnt manifest with one line per box/SSC group. The second is
 * an Excel prenote: a template is copied and filled with config values plus an item estimate taken
 * from the same weekday a week earlier. The constructor must load whistl_config.json before either
 * generate method runs. The prenote reuses the .tnt file name and the bag ID format, so both files
 * share one naming scheme for the same UTC day.
 */
using Newtonsoft.Json;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ElnoLix.BL.Managers
{
    public class WhistlManager : BaseManager
    {
        /// <summary>
        /// Set once in the constructor from whistl_config.json in the application base directory;
        /// every config value in both files comes from here.
        /// </summary>
        private readonly WhistlConfig config;
        private SpreadSheetManager spreadSheetManager;

        public WhistlManager()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "whistl_config.json");
            using (var stream = new StreamReader(path))
            {
                var json = stream.ReadToEnd();
                config = JsonConvert.DeserializeObject<WhistlConfig>(json);
            }
            spreadSheetManager = new SpreadSheetManager();
        }

        /// <summary>
        /// Creates or overwrites today's .tnt file, writes the header and then one data line per
        /// group, and returns true whenever it finishes. Exceptions from file or database access
        /// reach the caller.
        /// </summary>
        public bool GenerateTNTFile(out string fileName)
        {
            fileName = GetTNTFileName();
            using (var stream = new FileStream(fileName, FileMode.Create))
            {
                using (var writer = new StreamWriter(stream))
                {
                    // Both counters start at 1 and rise together, so the n-th group gets bag
                    // suffix n and job reference number n.
                    var bagCount = 1;
                    var recordCount = 1;

                    //Write header line;
                    writer.WriteLine(GetHeaderLine());

                    // TruncateTime drops the time part in SQL, so any record whose collection date
                    // falls on today's UTC date is included.
                    var tnts = DbContext.TNTRecords.Where(t =>
                        DbFunctions.TruncateTime(t.CollectionDate) == DbFunctions.TruncateTime(DateTime.UtcNow));

                    // Groups are ordered by SSC only, so groups with the same SSC but different
                    // box codes have no set order between them.
                    var groupBySSC = tnts.GroupBy(x => new { x.BoxCode, x.SSC }).OrderBy(g => g.Key.SSC);
                    foreach (var group in groupBySSC)
                    {
                        if (group.Any())
                        {
                            var bagId = GetBagID(fileName, bagCount);
                            writer.WriteLine(GetLine(group, bagId, recordCount));
                            bagCount++;
                            recordCount++;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Overwrites any prenote already created for today's UTC date, then writes the cells into
        /// the "Whistl UK Notification" sheet of the copy.
        /// </summary>
        public bool GeneratePrenoteFile(out string fileName)
        {
            // copy the excel template
            var templateFolder = FileHelper.GetFolderPath("Content").FullName;
            var templatePath = Path.Combine(templateFolder, "prenote-template.xlsx");
            var destinationFolder = FileHelper.GetFolderPath("Whistl").FullName;
            fileName = Path.Combine(destinationFolder,
                $"{DateTime.UtcNow:yyyy_MM_dd}_24hr Notification Form.xlsx");

            File.Copy(templatePath, fileName, true);

            var data = GetPrenoteData();

            spreadSheetManager.UpdateSheet(fileName, "Whistl UK Notification", data);

            return true;
        }

        private IList<CellModel> GetPrenoteData()
        {
            var list = new List<CellModel>();
            // Uses the same name GetTNTFileName gives the manifest, so cell D27 names the .tnt
            // file produced on the same UTC day.
            var tntFileName = Path.GetFileNameWithoutExtension(GetTNTFileName());
            var bagCount = 1; // total bag is always 1
            // Integer division below truncates. For example, 320 items give 2 bags and 149 items
            // give 0, which is then raised to 1. The bag figure also fills the Prestore bag ID and
            // the "Items - Pres" cell.
            var estimatedItems = EstimateItems();
            // 2 touch depot has max 150 bags
            var estimatedBags = estimatedItems / 150;

            // at least 1
            estimatedBags = estimatedBags == 0 ? 1 : estimatedBags;
            // client name
            list.Add(new CellModel { Value = config.ClientName, Row = 5, Col = "E", DataType = CellValues.String });

            //Collection date
            list.Add(new CellModel { Value = string.Format(CultureInfo.InvariantCulture, "{0:dd/MM/yyyy}", DateTime.UtcNow), Row = 7, Col = "E", DataType = CellValues.String });

            //Next date
            list.Add(new CellModel { Value = string.Format(CultureInfo.InvariantCulture, "{0:dd/MM/yyyy}", DateTime.UtcNow.AddDays(1)), Row = 9, Col = "E", DataType = CellValues.String });

            //Client Code
            list.Add(new CellModel { Value = config.ClientCode, Row = 5, Col = "L", DataType = CellValues.String });

            //Mailing House ID 
            list.Add(new CellModel { Value = config.MailingHouseID, Row = 9, Col = "L", DataType = CellValues.String });

            //BoxSort filename  | bag file id does not start from 0
            list.Add(new CellModel { Value = tntFileName, Row = 27, Col = "D", DataType = CellValues.String });

            //Bag ID - total
            list.Add(new CellModel { Value = GetBagID(tntFileName, bagCount), Row = 27, Col = "E", DataType = CellValues.String });

            //Bag ID - Prestore
            list.Add(new CellModel { Value = GetBagID(tntFileName, estimatedBags), Row = 27, Col = "G", DataType = CellValues.String });

            //Items - Total
            list.Add(new CellModel { Value = estimatedItems.ToString(), Row = 27, Col = "H", DataType = CellValues.Number });

            //Items - Pres
            list.Add(new CellModel { Value = estimatedBags.ToString(), Row = 27, Col = "I", DataType = CellValues.Number });

            //Large
            list.Add(new CellModel { Value = config.LargeMailing, Row = 27, Col = "J", DataType = CellValues.String });


            //Machin.
            list.Add(new CellModel { Value = config.Machinability, Row = 27, Col = "K", DataType = CellValues.String });

            //Format
            list.Add(new CellModel { Value = config.FormatWhistlXLSX, Row = 27, Col = "L", DataType = CellValues.String });

            //Est(kg)
            list.Add(new CellModel { Value = "45", Row = 27, Col = "M", DataType = CellValues.Number });

            //KNP
            list.Add(new CellModel { Value = config.KNP, Row = 27, Col = "N", DataType = CellValues.String });

            //Location
            list.Add(new CellModel { Value = $"{config.Location}{DateTime.UtcNow:yyMMdd}", Row = 27, 
                Col = "O", DataType = CellValues.String });
            // Each cell targets a fixed row and column of the template, so moving cells in
            // prenote-template.xlsx means changing these positions.
            return list;
        }

        /// <summary>
        /// Keeps the weekday and steps back a whole week at a time until IsWorkingDay accepts the
        /// date, then totals ItemQuantity for that date.
        /// </summary>
        private int EstimateItems()
        {
            // Same weekday of the previous week
            var date = DateTime.UtcNow.AddDays(-7);

            while (!IsWorkingDay(Holidays, date))
            {
                date = date.AddDays(-7);
            }

            var tnts = DbContext.TNTRecords.Where(t => DbFunctions.TruncateTime(t.CollectionDate) == DbFunctions.TruncateTime(date));

            // Returns 0 when no records match, without running Sum over an empty set.
            return tnts.Any() ? tnts.Sum(i => i.ItemQuantity) : 0;
        }

        private string GetTNTFileName()
        {
            // Files are grouped in one folder per UTC year under the Whistl folder.
            var directory = FileHelper.GetFolderPath($"Whistl/{DateTime.UtcNow:yyyy}").FullName;
            // Day is the day of the month (1–31), not the weekday, and it is cast to WhistlDay
            // before its description is taken.
            var dayOfWeek = (WhistlDay) DateTime.UtcNow.Day;
            var month = (WhistlMonth) DateTime.UtcNow.Month;
            // The bag number is fixed, so the name always carries "00" between the mailing house
            // ID and the day text.
            var bagNumber = 0;
            var fileName = $"{config.ClientId}{config.MailingHouseID}{bagNumber:d2}{TypeHelper.ToDescription(dayOfWeek)}{TypeHelper.ToDescription(month)}.tnt";

            return Path.Combine(directory, fileName);
        }

        private string GetHeaderLine()
        {
            var headers = new List<string>
            {
                "Client ID",
                "SSC",
                "Postcode Area",
                "Format",
                "LT_60",
                "Machinable",
                "Bag Weight",
                "Bag Items",
                "Sortation",
                "Access Site Code",
                "Access Point",
                "Bag ID",
                "Collection Date",
                "Service Register",
                "Mailing House ID",
                "Job Reference",
                "PO Number",
                "Zn1Cd",
                "Zn1Cnt",
                "Zn2Cd",
                "Zn2Cnt",
                "Zn3Cd",
                "Zn3Cnt",
                "Zn4Cd",
                "Zn4Cnt",
                "Zn5Cd",
                "Zn5Cnt",
                "SCID",
                "EManifest"
            };

            // Each header is wrapped in double quotes and the headers are joined by commas, e.g.
            // ["A","B"] gives "A","B". GetLine uses the same format.
            return string.Format("\"{0}\"", string.Join("\",\"", headers));
        }

        /// <summary>
        /// Builds one manifest line for a group: item count and weight are summed over the group,
        /// and SSC, collection date and the lookups come from its first record.
        /// </summary>
        private string GetLine(IGrouping<object, TNTRecord> group, string bagId, int recordCount)
        {
            var first = group.First();
            var itemCount = group.Sum(r => r.ItemQuantity);
            var weight = group.Sum(r => r.Weight);
            // The SSC is compared as a string. When no segment matches, the Postcode Area column
            // is left empty.
            var sscInfo = DbContext.SSCSegments.FirstOrDefault(s => s.SSC == first.SSC.ToString());
            var postCodeArea = sscInfo == null ? string.Empty : sscInfo.WhistlDepotSegment;
            // All 29 values follow the order of the 29 headers in GetHeaderLine, so any change
            // must be made in both places. Access Site Code repeats the SSC, and the Zn5Cnt slot
            // carries the group's item count.
            var data = new List<string>
            {
                config.ClientId,
                first.SSC.ToString(),
                postCodeArea,
                config.Format,
                weight / itemCount < 60 ? "Y" : "N",
                config.Machinable,
                weight.ToString().PadLeft(6, ' '),
                itemCount.ToString(),
                config.Sortation,
                first.SSC.ToString(),
                config.AccessPoint,
                bagId,
                string.Format(CultureInfo.InvariantCulture, "{0:dd/MM/yyyy}", first.CollectionDate),
                config.ServiceRegister,
                config.MailingHouseID,
                $"{config.Location}{first.SSC}-{first.CollectionDate:yyyyMMdd}{recordCount:d6}",
                string.Format(CultureInfo.InvariantCulture, "PO-DSA-10002-{0:yyyy-MM-dd}", first.CollectionDate),
                config.Zn1Cd,
                config.Zn1Cnt,
                config.Zn2Cd,
                config.Zn2Cnt,
                config.Zn3Cd,
                config.Zn3Cnt,
                config.Zn4Cd,
                config.Zn4Cnt,
                config.Zn5Cd,
                itemCount.ToString(),
                config.SCID,
                config.EManifest
            };

            return string.Format("\"{0}\"", string.Join("\",\"", data));
        }

        private string GetBagID(string fileName, int bagCount)
        {
            // Takes the file name without directory or extension and adds bagCount zero-padded to
            // six digits, e.g. bag 3 adds "000003". The prenote passes a name that is already
            // stripped, so both callers build the same ID.
            return string.Format("{0}{1:d6}", Path.GetFileNameWithoutExtension(fileName), bagCount);
        }
    }
}
