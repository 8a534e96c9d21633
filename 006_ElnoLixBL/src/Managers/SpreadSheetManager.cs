/*
 * Builds password-protected Excel billing reports from post items and can also overwrite cells in
 * an existing workbook. The two report builders, GenerateOldExcelReport and GenerateExcelReport,
 * each assemble a list of RowModel objects: a first row, a header row, then one row per item. They
 * pass the rows to CreateSheet, which writes them with EPPlus and saves the file with AES-256
 * encryption. The header builders and row builders must produce cells in the same column order.
 * UpdateSheet takes a separate path through the Open XML SDK to edit cells that already exist in a
 * named sheet.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Linq;
using OfficeOpenXml;
using System.IO;
using System.Globalization;
using ElnoLix.BL.Extensions;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Helper;

namespace ElnoLix.BL.Managers
{
    /// <summary>
    /// The Teams column in the newer report is read through DbContext, which this class gets from
    /// BaseManager.
    /// </summary>
    public class SpreadSheetManager : BaseManager
    {
        /// <summary>
        /// "@" is the Excel number format that shows a cell's content as text.
        /// </summary>
        private readonly string textFormat = "@";
        /// <summary>
        /// Besides setting two-decimal display, this exact string tells CreateSheet to convert the
        /// cell's text into a number before writing it.
        /// </summary>
        private readonly string numberFormat = "0.00";

        /// <summary>
        /// The worksheet is found by name, and each CellModel's Col and Row locate a cell that must
        /// already exist in that sheet.
        /// </summary>
        public void UpdateSheet(string docName, string sheetName, IList<CellModel> data)
        {
            // Open the document for editing.
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(docName, true))
            {
                // If no sheet has this name, the loop and the save are both skipped, so the file
                // is left unchanged.
                WorksheetPart worksheetPart = GetWorksheetPartByName(document, sheetName);
                if (worksheetPart != null)
                {
                    foreach (var cm in data)
                    {
                        Cell theCell = GetCell(worksheetPart.Worksheet, cm.Col, cm.Row);

                        // The value is written as text, and the DataType set on the next line
                        // tells Excel how to read that text.
                        theCell.CellValue = new CellValue(cm.Value);
                        theCell.DataType = new EnumValue<CellValues>(cm.DataType);
                    }

                    // Save the worksheet.
                    worksheetPart.Worksheet.Save();
                }
            }
        }

        /// <summary>
        /// Rows and cells are placed by their position in the lists: rows[i].Cells[c] goes to sheet
        /// row i+1, column c+1, because EPPlus cell indexes start at 1.
        /// </summary>
        public void CreateSheet(string docName, IList<RowModel> rows, string password)
        {
            ExcelPackage pck = new ExcelPackage();
            ExcelWorksheet ws = pck.Workbook.Worksheets.Add("Billing Report");

            var rowsOrder = rows.OrderBy(e => e.Order);
            var rowsCount = rows.Count();

            for (var i = 0; i < rowsCount; i++)
            {
                var cells = rows[i].Cells;
                cells.OrderBy(e => e.Order);
                var cellsCount = cells.Count();

                for (var c = 0; c < cellsCount; c++)
                {
                    if (cells[c].Format == numberFormat)
                    {
                        // Text that does not parse as a double is written as 0, so the column
                        // stays numeric. For example, "12.5" becomes 12.5, and an empty string
                        // becomes 0.
                        ws.Cells[i + 1, c + 1].Value = double.TryParse(cells[c].Value, out _) ? double.Parse(cells[c].Value): 0;
                        ws.Cells[i + 1, c + 1].Style.Numberformat.Format = cells[c].Format;
                    }
                    else
                    {
                        ws.Cells[i + 1, c + 1].Value = cells[c].Value;
                        ws.Cells[i + 1, c + 1].Style.Numberformat.Format = cells[c].Format;
                    }
                }
            }

            // Setting the algorithm and then calling SaveAs with the password produces an
            // encrypted file, which Excel will not open until that password is given.
            pck.Encryption.Algorithm = EncryptionAlgorithm.AES256;
            pck.SaveAs(new FileInfo(docName), password);
        }

        /// <summary>
        /// The file is named after invoiceRef in the BillingReports folder. Sheet row 1 holds the
        /// company name, row 2 holds the 12-column old header, and each following row holds one
        /// item.
        /// </summary>
        public string GenerateOldExcelReport(string invoiceRef, string CompanyName, List<PostItemBase> items, string password)
        {
            string folderPath = FileHelper.GetFolderPath("BillingReports").FullName;
            string filePath = Path.Combine(folderPath, string.Format("{0}.xlsx", invoiceRef));

            uint rowOrder = 1;
            var rows = new List<RowModel>();
            List<RowCellModel> cells;

            cells = new List<RowCellModel>();
            cells.Add(new RowCellModel { Order = 1, Value = CompanyName, Format = textFormat });
            var row = new RowModel { Order = rowOrder++, Cells = cells };
            rows.Add(row);

            cells = GetOldHeader();
            row = new RowModel { Order = rowOrder++, Cells = cells };
            rows.Add(row);

            foreach (var item in items)
            {
                cells = GetOldRowCells(item);
                row = new RowModel { Order = rowOrder++, Cells = cells };
                rows.Add(row);
            }

            CreateSheet(filePath,  rows, password);

            return filePath;
        }

        /// <summary>
        /// The file is named after the invoice number. Row 1 is written with no cells, so it
        /// appears blank, and the header goes in row 2.
        /// </summary>
        public string GenerateExcelReport(XeroInvoiceResultModel invoiceResult, List<PostItem> items, string password)
        {
            string folderPath = FileHelper.GetFolderPath("BillingReports").FullName;
            string filePath = Path.Combine(folderPath, string.Format("{0}.xlsx", invoiceResult.InvoiceNumber));

            uint rowOrder = 1;
            var rows = new List<RowModel>();
            List<RowCellModel> cells;

            cells = new List<RowCellModel>();
            var row = new RowModel { Order = rowOrder++, Cells = cells };
            rows.Add(row);

            // Every distinct field name found in any item's extracted data becomes an extra
            // column. The same sequence is passed to both GetHeader and GetRowCells, so each value
            // lines up under its heading.
            var customFields = items.SelectMany(x => x.ExtractedData.Select(y => y.FieldName)).Distinct();
            cells = GetHeader(customFields);
            row = new RowModel { Order = rowOrder++, Cells = cells };
            rows.Add(row);

            foreach (var item in items)
            {
                cells = GetRowCells(invoiceResult, item, customFields);
                row = new RowModel { Order = rowOrder++, Cells = cells };
                rows.Add(row);
            }

            CreateSheet(filePath, rows, password);

            return filePath;
        }


        /// <summary>
        /// Returns null when the workbook has no sheet with this name; otherwise the sheet's
        /// relationship id is used to load its worksheet part.
        /// </summary>
        private static WorksheetPart GetWorksheetPartByName(SpreadsheetDocument document, string sheetName)
        {
            IEnumerable<Sheet> sheets = document.WorkbookPart.Workbook.GetFirstChild<Sheets>().Elements<Sheet>().Where(s => s.Name == sheetName);

            if (sheets.Count() == 0)
            {
                // The specified worksheet does not exist.

                return null;
            }

            // If several sheets share the name, only the first one is used.
            string relationshipId = sheets.First().Id.Value;
            WorksheetPart worksheetPart = (WorksheetPart)document.WorkbookPart.GetPartById(relationshipId);
            return worksheetPart;

        }

        /// <summary>
        /// The cell reference is made by joining the column letters and the row number, so "B" and
        /// 3 become "B3". The match ignores case.
        /// </summary>
        private static Cell GetCell(Worksheet worksheet, string columnName, uint rowIndex)
        {
            var row = GetRow(worksheet, rowIndex);

            if (row == null)
                return null;

            return row.Elements<Cell>().Where(c => string.Compare(c.CellReference.Value, columnName + rowIndex, true) == 0).First();
        }

        /// <summary>
        /// Sheet rows are matched on their stored RowIndex. First throws if the row has not been
        /// written to the sheet.
        /// </summary>
        private static Row GetRow(Worksheet worksheet, uint rowIndex)
        {
            return worksheet.GetFirstChild<SheetData>().
              Elements<Row>().Where(r => r.RowIndex == rowIndex).First();
        }

        /// <summary>
        /// The fixed names come first, followed by one heading per custom field. The 19 fixed names
        /// line up one-for-one with the 19 fixed cells that GetRowCells adds.
        /// </summary>
        private List<RowCellModel> GetHeader(IEnumerable<string> customFields)
        {
            string[] openBracket = new string[] { "Contact Name", "URN", "Submitted", "Recipient", "Postcode 4", "Postage", "Ink", "Printed",
                "Cost", "Sender", "Sender email", "Status", "Postage", "Invoice Number", "Reference", "Invoice Date", "Item failed by workflow", "Cost Center", "Teams" };
            // The array is sized for both parts. For example, 19 fixed names plus 2 custom fields
            // give 21 headings.
            string[] headers = new string[openBracket.Length + customFields.ToArray().Length];
            openBracket.CopyTo(headers, 0);
            customFields.ToArray().CopyTo(headers, openBracket.Length);
            
            List<RowCellModel> cells = new List<RowCellModel>();
            for(int i = 0; i < headers.Length; i++)
            {
                cells.Add(new RowCellModel { Order = (uint)i, Value = headers[i], Format = textFormat });
            }
            return cells;
        }

        /// <summary>
        /// These 12 headings correspond by position to the 12 cells that GetOldRowCells builds.
        /// </summary>
        private List<RowCellModel> GetOldHeader()
        {
            string[] headers = new string[] { "URN", "Submitted", "Recipient", "Postcode 4", "Postage", "Ink", "Printed", "Reference", "Cost", "Sender", "Status", "Postage" };
            List<RowCellModel> cells = new List<RowCellModel>();
            for (int i = 0; i < headers.Length; i++)
            {
                cells.Add(new RowCellModel { Order = (uint)i, Value = headers[i], Format = textFormat });
            }
            return cells;
        }

        /// <summary>
        /// Builds one data row for the newer report. The order of the Add calls sets the column
        /// order, so it must stay in step with GetHeader.
        /// </summary>
        private List<RowCellModel> GetRowCells(XeroInvoiceResultModel invoiceResult, PostItem item, IEnumerable<string> customFields)
        {
            List<RowCellModel> cells = new List<RowCellModel>();

            uint cellOrder = 1;

            cells.Add(new RowCellModel { Order = cellOrder++, Value = invoiceResult.ContactName, Format = textFormat });
            cells.Add(new RowCellModel { Order = cellOrder++, Value = item.UniqueNumberReference.ToString(), Format = textFormat });
            // The pattern is day-month-year followed by hours, minutes and seconds,
            // formatted with the invariant culture so it does not vary with server locale.
            cells.Add(new RowCellModel { Order = cellOrder++, Value = item.CreatedDate.ToString("dd-MM-yy HH:mm:ss", CultureInfo.InvariantCulture), Format = textFormat });
            cells.Add(new RowCellModel { Order = cellOrder++, Value = item.Recipient, Format = textFormat });
            cells.Add(new RowCellModel { Order = cellOrder++, Value = item.PostCode, Format = textFormat });
            cells.Add(new RowCellModel { Order = cellOrder++, Value = GetPostageClass(item), Format = textFormat });
            // The batch's mono flag decides the ink column, and on the next line its simplex flag
            // decides the printed column.
            cells.Add(new RowCellModel { Order = cellOrder++, Value = item.PostBatch.IsMono ? "Black" : "Colour", Format = textFormat });
            cells.Add(new RowCellModel { Order = cellOrder++, Value = item.PostBatch.IsSimplex ? "Single-sided" : "Double-sided", Format = textFormat });
            // The "#.##" pattern drops trailing zeros and writes an empty string for zero. So 1.5
            // becomes "1.5", and 0 becomes "", which CreateSheet then stores as 0.
            cells.Add(new RowCellModel { Order = cellOrder++, Value = item.Cost.ToString("#.##"), Format = numberFormat });
            // First and last name are joined with a single space.
            cells.Add(new RowCellModel { Order = cellOrder++, Value = $"{ item.PostBatch.UserProfile.FirstName } { item.PostBatch.UserProfile.LastName}", Format = textFormat });
            cells.Add(new RowCellModel { Order = cellOrder++, Value = item.PostBatch.UserProfile.Email, Format = textFormat });
            // Casting to the enum shows the status name, or the plain number if StatusId matches
            // no defined member.
            cells.Add(new RowCellModel { Order = cellOrder++, Value = ((ElnoLix.Utilities.Enums.PostStatusTypes)item.StatusId).ToString(), Format = textFormat });
            cells.Add(new RowCellModel { Order = cellOrder++, Value = item.GetPostageBillingReport(), Format = textFormat });
            cells.Add(new RowCellModel { Order = cellOrder++, Value = invoiceResult.InvoiceNumber, Format = textFormat });
            cells.Add(new RowCellModel { Order = cellOrder++, Value = item.Reference, Format = textFormat });
            cells.Add(new RowCellModel { Order = cellOrder++, Value = invoiceResult.InvoiceDate.ToString("dd-MM-yy mm:ss", CultureInfo.InvariantCulture), Format = textFormat });
            cells.Add(new RowCellModel { Order = cellOrder++, Value = item.DocumentErrorTypeId == (int)ElnoLix.Utilities.Enums.ReasonTypes.ItemFailedByWorkflow ? "True" : "False", Format = textFormat });
            cells.Add(new RowCellModel { Order = cellOrder++, Value = item.PostBatch.UserProfile.CostCenter, Format = textFormat });
            // This runs a database query for every row, listing the names of the teams the batch's
            // user belongs to.
            var teams = this.DbContext.TeamMembers.Where(x => x.UserProfileId == item.PostBatch.UserProfile.Id).Select(x => x.Team.Name).ToList();
            // Team names are separated by semicolons, so teams A and B become "A;B", and a user
            // with no team gets an empty cell.
            cells.Add(new RowCellModel { Order = cellOrder++, Value = string.Join(";",teams), Format = textFormat });
            foreach (var customField in customFields)
            {
                // If an item has several entries with the same field name, the first one is used.
                // A missing entry or a null value leaves the cell empty.
                var hasCustomField = item.ExtractedData.FirstOrDefault(x => x.FieldName == customField);
                var customFieldValue = hasCustomField?.Value ?? "";
                cells.Add(new RowCellModel { Order = cellOrder++, Value = customFieldValue, Format = textFormat });
            }

            return cells;
        }

        /// <summary>
        /// Builds one data row for the old report in the same order as GetOldHeader, taking the
        /// batch details from PostItemPostBatch.
        /// </summary>
        private List<RowCellModel> GetOldRowCells(PostItemBase item)
        {
            List<RowCellModel> cells = new List<RowCellModel>();
            cells.Add(new RowCellModel { Order = 1, Value = item.UniqueNumberReference.ToString(), Format = textFormat });
            cells.Add(new RowCellModel { Order = 2, Value = item.CreatedDate.ToString("dd-MM-yy HH:mm:ss", CultureInfo.InvariantCulture), Format = textFormat });
            cells.Add(new RowCellModel { Order = 3, Value = item.Recipient, Format = textFormat });
            cells.Add(new RowCellModel { Order = 4, Value = item.PostCode, Format = textFormat });
            cells.Add(new RowCellModel { Order = 5, Value = GetPostageClass(item), Format = textFormat });
            cells.Add(new RowCellModel { Order = 6, Value = item.PostItemPostBatch.IsMono ? "Black" : "Colour", Format = textFormat });
            cells.Add(new RowCellModel { Order = 7, Value = item.PostItemPostBatch.IsSimplex ? "Single-sided" : "Double-sided", Format = textFormat });
            cells.Add(new RowCellModel { Order = 8, Value = item.Reference, Format = textFormat });
            // Cost uses the default ToString here. CreateSheet converts that text back into a
            // number because this cell carries numberFormat.
            cells.Add(new RowCellModel { Order = 9, Value = item.Cost.ToString(), Format = numberFormat });
            cells.Add(new RowCellModel { Order = 10, Value = $"{ item.PostItemPostBatch.UserProfile.FirstName } { item.PostItemPostBatch.UserProfile.LastName}", Format = textFormat });
            cells.Add(new RowCellModel { Order = 11, Value = ((ElnoLix.Utilities.Enums.PostStatusTypes)item.StatusId).ToString(), Format = textFormat });
            cells.Add(new RowCellModel { Order = 12, Value = item.GetPostageBillingReport(), Format = textFormat });


            return cells;
        }

        /// <summary>
        /// EU and international destinations are labelled by region. Any other destination is
        /// labelled first or second class from the batch's first-class flag.
        /// </summary>
        private string GetPostageClass(PostItemBase item)
        {
            if (item.DestinationCode == ElnoLix.Utilities.Enums.DestinationCode.Eu)
                return "EUR";

            if (item.DestinationCode == ElnoLix.Utilities.Enums.DestinationCode.International)
                return "RoW";

            return item.PostItemPostBatch.IsFirstClass ? "1st" : "2nd";
        }
    }
}
