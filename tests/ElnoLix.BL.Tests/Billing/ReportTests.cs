/*
 * Generates each billing report through ReportManager on seeded rows, then reads back the text
 * file whose path the manager returns. Each test seeds rows on both sides of a report's date
 * window or filter, so the assertions show which rows the report keeps and in what order. They
 * also show how the report quotes, joins or splits values. Data rows are compared by their first
 * comma-separated field, the quoted URN, which works because no seeded URN contains a comma.
 */
using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using ElnoLix.BL.Managers;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using Xunit;

namespace ElnoLix.BL.Tests.Billing
{
    public class ReportTests : BillingTest
    {
        [Fact]
        public void DailyReportOfAllStatusesListsEachQaCheckedItemOfTheWindowOnce()
        {
            // Midnight of yesterday in UTC, so the window from day to day+1 lies wholly in the
            // past.
            var day = DateTime.UtcNow.Date.AddDays(-1);
            var sender = AddSender();
            // Adds a batched item and `qaRows` QAComplete history rows dated at its batch time;
            // NOQA below shows that an item without such a row is left out.
            void Add(string urn, PostStatusTypes status, DateTime batched, int qaRows)
            {
                var item = AddItem(sender, urn, status, i => { i.BatchedDate = batched; i.BatchStatusId = (int)PostItemBatchStatusTypes.Batched; });
                for (int n = 0; n < qaRows; n++)
                    Save(new PostStatusHistory { PostItemId = item.Id, StatusId = (int)PostStatusTypes.QAComplete, CreatedDate = batched });
            }
            // TWICE has two QAComplete rows yet must be listed once; NOQA has none, and LATE is
            // batched at 01:00 after the window's end, so only TWICE and VAN should remain.
            Add("TWICE", PostStatusTypes.PostMan, day.AddHours(9), 2);
            Add("VAN", PostStatusTypes.PostVan, day.AddHours(10), 1);
            Add("NOQA", PostStatusTypes.PostMan, day.AddHours(9), 0);
            Add("LATE", PostStatusTypes.PostMan, day.AddDays(1).AddHours(1), 1);

            // Passes status 0 and the automatic flag; the value returned is the path of the
            // written report file.
            var path = new ReportManager().GenerateDailyPostItemReport(day, day.AddDays(1), 0, isAutomatic: true);

            // The file name carries today's UTC date and the _AUTO_ marker, not the day the report
            // covers.
            Assert.EndsWith(DateTime.UtcNow.ToString("yyyyMMdd") + "_AUTO_DailyPostItemReport.txt", path);
            var lines = File.ReadAllLines(path);
            Assert.StartsWith("URN,Date/Time submitted,Account,Status,", lines[0]);
            Assert.Equal(new[] { "\"TWICE\"", "\"VAN\"" }, lines.Skip(1).Select(l => l.Split(',')[0]).OrderBy(u => u));
            // The VAN row should show the account A2601001 followed by the status text for
            // PostVan.
            Assert.Contains("\"A2601001\",\"Post van\"", lines.Single(l => l.StartsWith("\"VAN\"")));
        }

        [Fact]
        public void PostageReportOfAMonthAddsArchivedItemsAndAColumnPerExtractedField()
        {
            // Midnight on the first day of the current UTC month; LASTMONTH, created a day
            // earlier, should fall outside the report.
            var month = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1);
            var admin = AddSender(role: UserRoles.Administrator);
            // The reference contains double quotes, which the report must double inside its quoted
            // field, as the assertion on lines[1] checks.
            var live = AddItem(admin, "LIVE", set: i => { i.CreatedDate = month.AddHours(1); i.Reference = "R \"1\""; });
            AddItem(admin, "LASTMONTH", set: i => i.CreatedDate = month.AddDays(-1));
            // An archived item created in the month; it is expected after the live row because
            // includeArchivedItems is true.
            Save(new ArchivedPostItem
            {
                UniqueNumberReference = "ARCH", StatusId = (int)PostStatusTypes.Posted, CreatedDate = month.AddHours(2),
                ArchivedPostBatch = new ArchivedPostBatch { BatchIdFromClient = Guid.NewGuid(), PostedByUserProfileId = admin.Id, DocumentTypeId = 1, SubmittedDate = month }
            });
            // The field name Case becomes an extra last header column; the value's newline must
            // turn into a space, with the page number in front and a semicolon after.
            Save(new PostItemExtractedData { PostItemId = live.Id, FieldName = "Case", Value = "C-1\nline2", PageNumber = 1, CreatedDate = month });
            // Loads the user with its organisation, package and package spec for the report;
            // Single relies on the administrator being the only user profile saved.
            var user = Db.UserProfiles.Include("Organization.Package.PackageSpec").Single();

            var lines = File.ReadAllLines(new ReportManager().GeneratePostageReport(month, PostStatusTypes.Posted, user, includeArchivedItems: true));

            Assert.EndsWith(",Case", lines[0]);
            Assert.Equal(new[] { "\"LIVE\"", "\"ARCH\"" }, lines.Skip(1).Select(l => l.Split(',')[0]));
            Assert.Contains("\"R \"\"1\"\"\"", lines[1]);
            Assert.EndsWith("\"Page 1: C-1 line2;\"", lines[1]);
        }

        [Fact]
        public void ReceiveSplitReportTakesTheSplitItemsOfTheDayAfterTheDatesGiven()
        {
            // Start and end are the same 14:00 moment; the report is expected to cover the
            // calendar day after it, 4 March.
            var start = new DateTime(2026, 3, 3, 14, 0, 0);
            var user = AddSender();
            // IN1 is split and created on 4 March, so it is the one expected row; IN2 has the same
            // date but is not split, and IN3 is split but falls on 3 March.
            Save(new InboundPostItem { UniqueNumberReference = "IN1", IsSplitItem = true, NumberOfPages = 4, SplitStatusId = 2, SplitCompletedByUserProfileId = user.Id, CreatedDate = new DateTime(2026, 3, 4, 8, 0, 0) });
            Save(new InboundPostItem { UniqueNumberReference = "IN2", IsSplitItem = false, CreatedDate = new DateTime(2026, 3, 4, 8, 0, 0) });
            Save(new InboundPostItem { UniqueNumberReference = "IN3", IsSplitItem = true, CreatedDate = new DateTime(2026, 3, 3, 15, 0, 0) });

            var lines = File.ReadAllLines(new ReportManager().GenerateRecieveSplitReport(start, start));

            var row = Assert.Single(lines.Skip(1)).Split(',');
            // Columns 0, 2 and 6 hold the URN, the page count and the e-mail of the user who
            // completed the split, all unquoted.
            Assert.Equal(new[] { "IN1", "4", user.Email }, new[] { row[0], row[2], row[6] });
        }

        [Fact]
        public void CustomDataReportSpreadsMultiLineFieldsOverColumnsForOneOrganisation()
        {
            var day = DateTime.UtcNow.Date;
            var sender = AddSender();
            var a = AddItem(sender, "A", set: i => i.CreatedDate = day.AddHours(1));
            var b = AddItem(sender, "B", set: i => i.CreatedDate = day.AddHours(2));
            // An item of another account on the same day; its Secret field must produce neither a
            // row nor a column.
            var other = AddItem(AddSender("A2601002"), "OTHER", set: i => i.CreatedDate = day.AddHours(1));
            // The two-line address is expected to spread over the columns Address 1 and Address 2.
            Save(new PostItemExtractedData { PostItemId = a.Id, FieldName = "Address", Value = "1 High St\nLeeds", CreatedDate = day });
            Save(new PostItemExtractedData { PostItemId = a.Id, FieldName = "Case", Value = "C1", CreatedDate = day });
            Save(new PostItemExtractedData { PostItemId = b.Id, FieldName = "Case", Value = "C2", CreatedDate = day });
            Save(new PostItemExtractedData { PostItemId = other.Id, FieldName = "Secret", Value = "x", CreatedDate = day });

            var lines = File.ReadAllLines(new ReportManager().GenerateCustomDataReport(day, day.AddDays(1), sender.OrganizationId));

            // The header is unquoted; B has no address, so its two address cells are empty quoted
            // strings.
            Assert.Equal(new[] { "Address 1,Address 2,Case", "\"1 High St\",\"Leeds\",\"C1\"", "\"\",\"\",\"C2\"" }, lines);
        }
    }
}
