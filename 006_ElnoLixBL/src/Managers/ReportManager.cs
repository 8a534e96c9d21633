/*
 * Builds report files from database data, writes each under a reports folder, and returns the
 * file's path. Each public Generate method gathers rows either straight from DbContext (inherited
 * from BaseManager) or, for the postage report, through PostManager. It writes a header, then one
 * line per record built by a matching GetRecordLine overload. Columns are joined with the
 * Separator app setting, and lists inside a column use SeparatorNestedList. GetFormatedDate stamps
 * file names with the current UTC time. GetLastReportByType and StoreReportDetails read and write
 * Report rows that record which period each report type covered.
 */
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers.API;
using ElnoLix.BL.Mapper;
using ElnoLix.BL.Model;
using ElnoLix.DL;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Text.RegularExpressions;

namespace ElnoLix.BL.Managers
{
    /// <summary>
    /// Report Manager
    /// </summary>
    public class ReportManager: BaseManager, Contracts.IReportManager
    {
        #region declarations
       
        /// <summary>
        /// Both separators are read from AppSettings when each instance is created; string.Join
        /// treats a null separator as an empty string, so a missing key runs the columns together.
        /// </summary>
        readonly string separator = System.Configuration.ConfigurationManager.AppSettings["Separator"];
        readonly string separator_nested_list = System.Configuration.ConfigurationManager.AppSettings["SeparatorNestedList"];

        private API.PostAPIManager postApiManager;
        private PostManager postManager;
        private NLogLogger logger;
        #endregion

        /// <summary>
        /// Each ReportManager builds its own PostManager, PostAPIManager and logger, so instances
        /// share none of them.
        /// </summary>
        public ReportManager()
        {
            postApiManager = new API.PostAPIManager();
            postManager = new PostManager();
            logger = new NLogLogger("report-manager");
        }

        /// <summary>
        /// Joins post items to their QAComplete status-history rows and keeps batched items whose
        /// BatchedDate lies in the half-open range [startDate, endDate); a StatusId of 0 keeps
        /// every status.
        /// </summary>
        public string GenerateDailyPostItemReport(DateTime startDate, DateTime endDate, int StatusId, bool isAutomatic = false)
        {

            var folder = FileHelper.GetFolderPath("Reports/PostItemReports").FullName;
            // Automatic runs are named by UTC day plus "_AUTO", so two automatic runs on the same
            // day write to the same file and FileMode.Create overwrites it; manual runs use
            // GetFormatedDate, which includes seconds.
            var path = System.IO.Path.Combine(folder, $@"{(isAutomatic? DateTime.UtcNow.ToString("yyyyMMdd")+"_AUTO" : GetFormatedDate(DateTime.UtcNow))}_DailyPostItemReport.txt");

            var posts = this.DbContext.PostItems;
            // The join is an inner join, so a post with no QAComplete history row is left out, and
            // a post with several such rows yields several rows, which are reduced to one per URN
            // after the query runs.
            var posthistories = this.DbContext.PostStatusHistory.Where(h => h.StatusId == (int)PostStatusTypes.QAComplete);
            var data = posts.Join(
                posthistories,
                post => post.Id,
                history => history.PostItemId,
                (post, history) => new { post, history }
                )
                .Where(h => (StatusId == 0 || h.post.StatusId == StatusId)
                && h.post.BatchStatusId == (int)PostItemBatchStatusTypes.Batched
                && h.post.BatchedDate >= startDate && h.post.BatchedDate < endDate);

            // The projection stays part of the query until ToList, so navigation values, batch
            // file names and rule codes are read in the same database round trip as the join.
            var result = data.Select(h => new DailyPostItemCSVModel
            {
                URN = h.post.UniqueNumberReference,
                Submitted = h.post.CreatedDate,
                AccountNumber = h.post.PostBatch.UserProfile.Organization.AccountNumber,
                StatusId = h.post.StatusId,
                PageCount = h.post.PageCount,
                IsMono = h.post.PostBatch.IsMono,
                IsFirstClass = h.post.PostBatch.IsFirstClass,
                Weight = h.post.Weight,
                Envelope = h.post.Envelope,
                TimeTransferred = h.history.CreatedDate,
                PostboxName = h.post.PostBatch.DocumentSubmission.PostBox != null ? h.post.PostBatch.DocumentSubmission.PostBox.Name : (h.post.PostBatch.PostBox != null ? h.post.PostBatch.PostBox.Name : "N/A"),
                FastTracked = h.post.IsFastTracked ? "TRUE": "FALSE",
                BatchIds = h.post.PostItemBatches.Select(pb => pb.BatchFileName).ToList(),
                Rules = h.post.DocumentRules.Select(r => r.RuleCode).ToList()
            });

            //do not select multiple items with the same URN
            var final = result.ToList().GroupBy(x => x.URN).Select(g => g.First());

            using (System.IO.FileStream fileCsv = new System.IO.FileStream(path, System.IO.FileMode.Create))
            {
                using (System.IO.StreamWriter w = new System.IO.StreamWriter(fileCsv))
                {
                    // The header is written tab-delimited for readability and then split and
                    // re-joined with the configured separator; its 14 columns must stay in the
                    // same order as the DailyPostItemCSVModel overload of GetRecordLine.
                    var headLine =  "URN\tDate/Time submitted\tAccount\tStatus\tFinal pagecount\tPrint\tClass\tWeight\tEnvelope\tDate/Time transferred (from Post Tray)\tPostbox used\tFastrack™\tBatchID\tWorkflows applied";
                    w.WriteLine(string.Join(separator, headLine.Split('\t')));//headLine
                    foreach (DailyPostItemCSVModel itm in final)
                    {
                        var line = GetRecordLine(itm);
                        w.WriteLine(line);
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// One line per item of the organisation created in [startDate, endDate), one column per
        /// extracted field; a field whose values run over several lines gets a column per line.
        /// </summary>
        public string GenerateCustomDataReport(DateTime startDate, DateTime endDate, int organizationId)
        {
            // The organization id is part of the file name, so reports for different organizations
            // generated in the same second do not overwrite each other.
            var folder = FileHelper.GetFolderPath("Reports/CustomDataReports").FullName;
            var path = System.IO.Path.Combine(folder, $@"{GetFormatedDate(DateTime.UtcNow)}_{organizationId}_CustomDataReport.csv");

            // Selects the organization's items created in [startDate, endDate); nothing runs
            // against the database until the join below is materialized.
            var items = DbContext.PostItems.Where(x => x.PostBatch.UserProfile.OrganizationId == organizationId
                                                       && x.CreatedDate >= startDate && x.CreatedDate < endDate);
            // PostItemId on extracted data is nullable, so the item Id is cast to int? for the
            // join. After loading, rows are grouped per post item and each group becomes one
            // output line, so items with no extracted data produce no line.
            var data = DbContext.PostItemExtractedData
                .Join(items, x => x.PostItemId, x => (int?)x.Id, (data, item) => data)
                .ToList()
                .GroupBy(x => x.PostItemId)
                .ToList();

            // For every field name, NewLinesCount is the greatest number of lines any value of it
            // has, with null counted as one empty line; values "a\nb" and "c" give 2. Fields are
            // sorted by name to fix the column order.
            var customFields = data.SelectMany(g => g).GroupBy(x => x.FieldName)
                .Select(g => new ExtractedDataTotalViewModel
                {
                    FieldName = g.Key,
                    NewLinesCount = g.Max(x => (x.Value ?? "").Split(new[] { "\n" }, StringSplitOptions.None).Length)
                }).OrderBy(x => x.FieldName).ToList();
            // If any single field spans several lines, every field switches to the per-line
            // layout; otherwise each field takes exactly one column.
            var newLinesAsColumns = customFields.Any(x => x.NewLinesCount > 1);

            using (var w = new System.IO.StreamWriter(path))
            {
                // In the per-line layout a field with NewLinesCount 2 becomes the columns "Address
                // 1" and "Address 2", while a field with a count of 1 keeps its plain name.
                var headLine = newLinesAsColumns
                    ? customFields.SelectMany(f => Enumerable.Range(1, f.NewLinesCount).Select(i => f.NewLinesCount > 1 ? $"{f.FieldName} {i}" : f.FieldName))
                    : customFields.Select(f => f.FieldName);
                w.WriteLine(string.Join(separator, headLine));
                // Each group is passed with the full customFields list, so every line gets the
                // same number of columns as the header, with blanks filling the gaps.
                foreach (var item in data)
                {
                    w.WriteLine(GetRecordLine(item, customFields, newLinesAsColumns));
                }
            }
            return path;
        }

        /// <summary>
        /// Moves the window forward: the start becomes midnight of the following day and the end
        /// midnight two days later, so a start at 15:00 on day 10 and an end at 09:00 on day 12
        /// select [day 11 00:00, day 14 00:00).
        /// </summary>
        public string GenerateRecieveSplitReport(DateTime startDate, DateTime endDate)
        {
            startDate = startDate.AddDays(1).Date;
            endDate = endDate.AddDays(2).Date;

            var folder = FileHelper.GetFolderPath("Reports/PostItemReports").FullName;
            var path = System.IO.Path.Combine(folder, $@"{GetFormatedDate(DateTime.UtcNow)}_RecieveSplitReport.csv");

            // Only items flagged as split are included; the query runs while the foreach below
            // enumerates it.
            var data = DbContext.InboundPostItems.Where(x => x.CreatedDate >= startDate && x.CreatedDate < endDate && x.IsSplitItem);

            using (System.IO.FileStream fileCsv = new System.IO.FileStream(path, System.IO.FileMode.Create))
            {
                using (System.IO.StreamWriter w = new System.IO.StreamWriter(fileCsv))
                {
                    // The seven header columns match the order in which
                    // GetRecordLine(InboundPostItem) adds its values.
                    var headLine = "URN\tCreatedDate\tNumber of Pages\tSplit Start Date Time\tSplit End Date Time\tSplit Status\tUser";
                    w.WriteLine(string.Join(separator, headLine.Split('\t')));//headLine
                    foreach (var itm in data)
                    {
                        var line = GetRecordLine(itm);
                        w.WriteLine(line);
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// Unlike the other overloads, this one uses List.Add directly. Dates use DateTime's
        /// default current-culture format, and a missing completing user gives a null email, which
        /// string.Join writes as an empty column.
        /// </summary>
        private string GetRecordLine(InboundPostItem item)
        {
            var lLineItems = new List<string>();

            lLineItems.Add(item.UniqueNumberReference);
            lLineItems.Add(item.CreatedDate.ToString());
            lLineItems.Add(item.NumberOfPages.ToString());
            lLineItems.Add(item.SplitStartDateTime.ToString());
            lLineItems.Add(item.SplitEndDateTime.ToString());
            lLineItems.Add(item.SplitStatusId.ToString());
            lLineItems.Add(item.SplitCompletedByUserProfile?.Email);

            return string.Join(separator, lLineItems);
        }

        /// <summary>
        /// Returns the report of the given type with the latest EndDate, or null when none has been
        /// stored.
        /// </summary>
        public Report GetLastReportByType(ReportTypes type)
        {
            return DbContext.Reports.Where(r => r.Type == type).OrderByDescending(r => r.EndDate).FirstOrDefault();
        }

        /// <summary>
        /// Saves right away, so a later GetLastReportByType call for the same type sees this row if
        /// its EndDate is the latest.
        /// </summary>
        public void StoreReportDetails(string name, ReportTypes type, DateTime startDate, DateTime endDate)
        {
            DbContext.Reports.Add(new Report { Name = name, StartDate = startDate, EndDate = endDate, Type = type, CreatedDate = DateTime.UtcNow });
            DbContext.SaveChanges();
        }

        /// <summary>
        /// Converts the Item to a string representation following the csv export structure
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private string GetRecordLine (DailyPostItemCSVModel item)
        {
            var lLineItems = new List<string>();

            lLineItems.AddValue(item.URN);
            // ToLocalTime treats a DateTime whose Kind is Unspecified as UTC, so stored times are
            // shifted to the server's zone before formatting.
            lLineItems.AddValue(item.Submitted.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss"));
            lLineItems.AddValue(item.AccountNumber);
            lLineItems.AddValue(((PostStatusTypes)item.StatusId).ToDescription());
            // A null PageCount passes null to AddValue rather than an empty string.
            lLineItems.AddValue(item.PageCount?.ToString());
            lLineItems.AddValue(item.IsMono ? "Black" : "Colour");
            lLineItems.AddValue(item.IsFirstClass ? "1st" : "2nd");
            lLineItems.AddValue(item.Weight.ToString());
            lLineItems.AddValue(item.Envelope);
            lLineItems.AddValue(item.TimeTransferred.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss"));
            lLineItems.AddValue(item.PostboxName);
            lLineItems.AddValue(item.FastTracked);
            // Batch file names and rule codes share one column each, joined with the nested-list
            // separator so they are not split into separate columns.
            lLineItems.AddValue(string.Join(separator_nested_list, item.BatchIds));
            lLineItems.AddValue(string.Join(separator_nested_list, item.Rules));

            return string.Join(separator, lLineItems);
        }

        /// <summary>
        /// Sorting customFields again makes the column order match the header even if the caller's
        /// list was not sorted.
        /// </summary>
        private string GetRecordLine(IEnumerable<PostItemExtractedData> items, List<ExtractedDataTotalViewModel> customFields, bool newLinesAsColumns)
        {
            var lLineItems = new List<string>();
            customFields = customFields.OrderBy(x => x.FieldName).ToList();
            foreach (var field in customFields)
            {
                // A row matches when its FieldName is a prefix of the column's name, so a row
                // named "Ref" also matches the column "Reference"; only the first matching row is
                // used.
                var cfields = items.FirstOrDefault(x => field.FieldName.StartsWith(x.FieldName));
                if (cfields != null)
                {
                    if (!newLinesAsColumns)
                    {
                        // In the single-column layout the whole value is written, newlines
                        // included.
                        lLineItems.AddValue(cfields.Value ?? "");
                    }
                    else
                    {
                        // Each line of the value gets its own column. With NewLinesCount 3 and the
                        // value "a\nb", this writes "a" and "b", and the padding below adds one
                        // blank column.
                        var lines = cfields.Value.Split(new[] { "\n" }, StringSplitOptions.None);

                        foreach (var line in lines)
                        {
                            lLineItems.AddValue(line ?? "");
                        }
                        // Padding up to NewLinesCount keeps this field's columns aligned with its
                        // header entries for values shorter than the longest one.
                        var diff = field.NewLinesCount - lines.Count();
                        for (var i = 0; i < diff; i++)
                        {
                            lLineItems.AddValue("");
                        }
                    }
                }
                else
                {
                    // A field the item lacks still takes one blank column, or NewLinesCount blanks
                    // in the per-line layout, so later columns stay in place.
                    if (!newLinesAsColumns)
                    {
                        lLineItems.AddValue("");
                    }
                    else
                    {
                        var diff = field.NewLinesCount;

                        for (var i = 0; i < diff; i++)
                        {
                            lLineItems.AddValue("");
                        }
                    }
                }
            }


            return string.Join(separator, lLineItems);
        }

        /// <summary>
        /// Converts the Item to a string representation following the csv export structure
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private string GetRecordLine(InvoiceItemCSVModel item, List<string> customFields)
        {
            // Writes 19 fixed columns and then one column per entry of customFields; team names
            // are joined with a literal ";" rather than the nested-list separator.
            var lLineItems = new List<string>();

            lLineItems.AddValue(item.URN);
            lLineItems.AddValue(item.Submitted.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss"));
            lLineItems.AddValue(item.Recipient);
            lLineItems.AddValue(item.PostCode);
            lLineItems.AddValue(item.IsFirstClass ? "1st" : "2nd");
            lLineItems.AddValue(item.IsMono ? "Black" : "Colour");
            lLineItems.AddValue(item.IsSimplex ? "Single-sided" : "Double-sided");
            lLineItems.AddValue(item.PageCount?.ToString());
            lLineItems.AddValue(item.Reference);
            lLineItems.AddValue(item.FastTrackPrice.ToString());
            lLineItems.AddValue(item.Cost.ToString());
            lLineItems.AddValue(item.Sender);
            lLineItems.AddValue(((PostStatusTypes)item.StatusId).ToDescription());
            lLineItems.AddValue(item.AccountName);
            lLineItems.AddValue(item.AccountNumber);
            lLineItems.AddValue(item.DestinationCode?.ToDescription());
            lLineItems.AddValue(item.AccountOwner);
            lLineItems.AddValue(string.Join(";", item.Team));
            lLineItems.AddValue(item.CostCenter);

            // Groups an item's extracted values by field name, so a field found on pages 2 and 3
            // becomes "Page 2: x, Page 3: y".
            var cfields = item.CustomDataFields.GroupBy(f => f.FieldName).
                ToDictionary(g => g.Key,
                g => string.Join(", ", g.Select(i => "Page " + i.PageNumber.ToString() + ": " + i.Value)));

            // Columns follow the order of customFields, and a field the item lacks gives an empty
            // column, keeping lines aligned with the caller's header.
            foreach (var customField in customFields)
            {
                if (cfields.ContainsKey(customField))
                {
                    lLineItems.AddValue(cfields[customField].Trim());
                }
                else
                {
                    lLineItems.AddValue("");
                }
            }
            
            return string.Join(separator, lLineItems);
        }

        /// <summary>
        /// Converts the Item to a string representation following the csv export structure
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private string GetRecordLine(CollectedDataItemCSVModel item, List<string> customFields)
        {
            // Custom field values come first, matched by exact Name with the first match winning,
            // and are followed by nine fixed columns: constant literals, the cost twice, blanks,
            // the submission date without time, and the private comment.
            var lLineItems = new List<string>();

            foreach (var customField in customFields)
            {
                var modelCustomField = item.DataCollectionFieldValues.FirstOrDefault(x => x.Name == customField);
                if (modelCustomField != null)
                {
                    lLineItems.AddValue(modelCustomField.Value.Trim());
                }
                else
                {
                    lLineItems.AddValue("");
                }
            }

            lLineItems.AddValue("1");
            lLineItems.AddValue("1021");
            lLineItems.AddValue("1");
            lLineItems.AddValue(item.CostValue.ToString());
            lLineItems.AddValue(item.CostValue.ToString());
            lLineItems.AddValue("");
            lLineItems.AddValue(item.SubmittedDate.ToLocalTime().ToString("yyyy/MM/dd"));
            lLineItems.AddValue("");
            lLineItems.AddValue(item.PrivateComment);

            return string.Join(separator, lLineItems);
        }

        /// <summary>
        /// Produces "yyyyMMdd_HH-mm-ss" with a 24-hour clock; 09:05:07 appears as "_09-05-07", so
        /// two reports of one kind started in the same second share a name and the later one
        /// overwrites the earlier.
        /// </summary>
        private string GetFormatedDate(DateTime date)
        {
            var year = date.ToString("yyyy");
            var month = date.Month.ToString("00");
            var day = date.Day.ToString("00");
            var hour = date.Hour.ToString("00");
            var minute = date.Minute.ToString("00");
            var second = date.Second.ToString("00");

            return string.Format("{0}{1}{2}_{3}-{4}-{5}", year, month, day, hour, minute, second);
        }

        #region csv exports
        private string GetRecordLine(PostTableCSVModel item, List<string> customFields)
        {
            // Writes 15 fixed columns matching the header in GeneratePostageReport, then one
            // column per custom field.
            var lLineItems = new List<string>();
            
            lLineItems.AddValue(item.UniqueNumberReference);
            lLineItems.AddValue(item.Submitted.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss"));
            lLineItems.AddValue(((PostStatusTypes)item.StatusId).ToDescription());
            lLineItems.AddValue(item.Recipient);
            // An item with no DestinationCode is shown with the description of enum value 1.
            lLineItems.AddValue(!item.DestinationCode.HasValue ? ((DestinationCode)1).ToDescription() : ((DestinationCode)item.DestinationCode).ToDescription());
            lLineItems.AddValue(item.Postage);
            lLineItems.AddValue(item.Ink);
            lLineItems.AddValue(item.Printed);
            lLineItems.AddValue(item.AttachmentsCount > 0 ? "true" : "false");
            lLineItems.AddValue(item.Reference);
            lLineItems.AddValue(item.Cost.ToString());
            lLineItems.AddValue(item.Sender);
            lLineItems.AddValue(item.IsShared.ToString());
            // The handover date is written date-only as yyyy-MM-dd, while the certified date uses
            // the default current-culture format.
            lLineItems.AddValue(item.RoyalMailHandoverDate.HasValue ? item.RoyalMailHandoverDate.Value.ToString("yyyy-MM-dd") : string.Empty);
            lLineItems.AddValue(item.ClearSendCertifiedDate.HasValue ? item.ClearSendCertifiedDate.Value.ToString() : string.Empty);
            
            foreach (var customField in customFields)
            {
                // Every extracted row with this field name is joined as "Page 1: a;Page 2: b;".
                // Runs of whitespace, newlines included, collapse to one space so a value cannot
                // break the line, and Trim leaves the trailing ";" in place.
                var extractedFieldData = item.ExtractedData.FirstOrDefault(x => x.FieldName == customField);
                if(extractedFieldData != null)
                {
                 var data = string.Empty;
                    foreach (var cWhere in item.ExtractedData.Where(x => x.FieldName == customField))
                    {
                        data += $"Page {cWhere.PageNumber}: {Regex.Replace(cWhere.Value, @"\s+", " ")};";
                    }
                   
                    lLineItems.AddValue(data.Trim());
                }
                else
                {
                    lLineItems.AddValue("");
                }
            }

            return string.Join(separator, lLineItems);
        }

        public string GeneratePostageReport(DateTime month, PostStatusTypes status, UserProfile currentUserProfile, bool includeArchivedItems = false)
        {
            // The file name uses the current UTC time, so the file is written fresh on each call.
            var folder = FileHelper.GetFolderPath("Reports/PostItemReports").FullName;
            var path = System.IO.Path.Combine(folder, $@"{GetFormatedDate(DateTime.UtcNow)}_PostageReport.csv");

            // The window runs from month to one month later, so a value at midnight on the 1st
            // covers exactly that calendar month.
            var startDate = month;
            var endDate = month.AddMonths(1);
            List<PostItem> postItems = null;
            List<ArchivedPostItem> archivedPostItems = null;

            // Items created before now minus ArchiveLengthDays are hidden from users who are not
            // system administrators; a 90-day package hides anything older than 90 days.
            var packageSpec = currentUserProfile.Organization.Package.PackageSpec;
            var archiveLengthDays = packageSpec.ArchiveLengthDays;
            var archiveDate = DateTime.UtcNow.AddDays(-archiveLengthDays);

            // Live items are filtered by the archive cutoff and the month window, sorted newest
            // first, and then mapped to CSV models.
            postItems = postManager.GetPostItemsByUserAndStatus(currentUserProfile, status, false)
            .Where(x => currentUserProfile.AspRoleId == (int)UserRoles.SystemAdministrator || x.CreatedDate > archiveDate)
            .Where(x => x.CreatedDate >= startDate && x.CreatedDate < endDate).OrderByDescending(x => x.CreatedDate).ToList();
               
            var csvModels = postItems.To<List<PostTableCSVModel>>();

            // Archived items pass through the same filters and are appended after the live ones,
            // so the file is sorted newest first within each group but not across the two.
            if (includeArchivedItems)
            {
               
                var archivedposts = postManager.GetArchivedPostItemsByUserAndStatus(currentUserProfile, status, false)
                .Where(x => currentUserProfile.AspRoleId == (int)UserRoles.SystemAdministrator || x.CreatedDate > archiveDate)
                .Where(x => x.CreatedDate >= startDate && x.CreatedDate < endDate).OrderByDescending(x => x.CreatedDate).ToList();

                
                archivedPostItems = archivedposts;

                csvModels.AddRange(archivedposts.To<List<PostTableCSVModel>>());
            }

            using (System.IO.FileStream fileCsv = new System.IO.FileStream(path, System.IO.FileMode.Create))
            {
                using (System.IO.StreamWriter w = new System.IO.StreamWriter(fileCsv))
                {
                    // Custom columns are the distinct extracted field names across all rows, in
                    // first-seen order; the same list is passed to every GetRecordLine call so
                    // lines and header stay aligned.
                    var customFields = csvModels.SelectMany(x => x.ExtractedData.Select(y => y.FieldName)).Distinct().ToList();
                    // The fixed header is written ';'-delimited here and re-joined with the
                    // configured separator before the custom field names are appended.
                    var headLine = "URN;Submitted;Status;Recipient;Destination;Postage;Ink;Printed;Attachments;Reference;Cost;Sender;Shared;Royal Mail Handover Date;ClearSend Certified".Split(';')
                        .Concat(customFields).ToList();
                    w.WriteLine(string.Join(separator, headLine));
                    foreach (PostTableCSVModel itm in csvModels)
                    {
                        var line = GetRecordLine(itm, customFields);
                        w.WriteLine(line);
                    }                            
                }
            }
            return path;
        }
        #endregion
    }
}
