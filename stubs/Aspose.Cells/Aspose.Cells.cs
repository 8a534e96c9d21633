// Stands in for Aspose.Cells (a paid library that is not used): a workbook's sheets and the cells the mail merge
// reads. The .xlsx (or .csv) file is read with EPPlus. Rows and columns count from 0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OfficeOpenXml;

namespace Aspose.Cells
{
    public class Workbook
    {
        private readonly ExcelPackage package;

        /// <summary>
        /// This stub reads only .csv itself and hands every other file to EPPlus as an OpenXml
        /// package, so an .xls fails here, whereas Aspose.Cells also opens .xls and other formats.
        /// </summary>
        public Workbook(string fileName)
        {
            if (string.Equals(Path.GetExtension(fileName), ".csv", StringComparison.OrdinalIgnoreCase))
            {
                package = new ExcelPackage();
                package.Workbook.Worksheets.Add(Path.GetFileNameWithoutExtension(fileName))
                    .Cells["A1"].LoadFromText(File.ReadAllText(fileName).Replace("\r\n", "\n").Replace("\n", "\r\n"), new ExcelTextFormat { TextQualifier = '"' });
            }
            else
            {
                package = new ExcelPackage(new FileInfo(fileName));
            }
            Worksheets = new WorksheetCollection(package.Workbook.Worksheets.Select(s => new Worksheet(s)).ToList());
        }

        public WorksheetCollection Worksheets { get; }
    }

    public class WorksheetCollection
    {
        private readonly List<Worksheet> sheets;

        internal WorksheetCollection(List<Worksheet> sheets)
        {
            this.sheets = sheets;
        }

        public Worksheet this[int index] => sheets[index];
    }

    public class Worksheet
    {
        internal Worksheet(ExcelWorksheet sheet)
        {
            Cells = new Cells(sheet);
        }

        public Cells Cells { get; }
    }

    public enum LookInType { Values, Formulas }

    public enum LookAtType { Contains, StartWith, EndWith, EntireContent }

    public class FindOptions
    {
        public LookInType LookInType { get; set; }
        public LookAtType LookAtType { get; set; }
    }

    public class Cells
    {
        private readonly ExcelWorksheet sheet;

        internal Cells(ExcelWorksheet sheet)
        {
            this.sheet = sheet;
        }

        private IEnumerable<ExcelRangeBase> Filled => sheet.Cells.Where(c => c.Value != null);

        /// <summary>Index of the last row holding a value, -1 for an empty sheet.</summary>
        public int MaxDataRow => Filled.Select(c => c.Start.Row - 1).DefaultIfEmpty(-1).Max();

        public Cell this[int row, int column] => new Cell(sheet.Cells[row + 1, column + 1]);

        /// <summary>The first cell after previousCell (row by row) whose text matches, ignoring case; null if none.</summary>
        public Cell Find(object what, Cell previousCell, FindOptions findOptions)
        {
            string wanted = Convert.ToString(what) ?? "";
            foreach (var cell in Filled.OrderBy(c => c.Start.Row).ThenBy(c => c.Start.Column))
            {
                if (previousCell != null && (cell.Start.Row - 1 < previousCell.Row || cell.Start.Row - 1 == previousCell.Row && cell.Start.Column - 1 <= previousCell.Column))
                    continue;
                string text = findOptions?.LookInType == LookInType.Formulas && !string.IsNullOrEmpty(cell.Formula) ? "=" + cell.Formula : cell.Text;
                bool found;
                switch (findOptions?.LookAtType ?? LookAtType.Contains)
                {
                    case LookAtType.EntireContent: found = string.Equals(text, wanted, StringComparison.OrdinalIgnoreCase); break;
                    case LookAtType.StartWith: found = text.StartsWith(wanted, StringComparison.OrdinalIgnoreCase); break;
                    case LookAtType.EndWith: found = text.EndsWith(wanted, StringComparison.OrdinalIgnoreCase); break;
                    default: found = text.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0; break;
                }
                if (found)
                    return new Cell(cell);
            }
            return null;
        }
    }

    public class Cell
    {
        private readonly ExcelRangeBase cell;

        internal Cell(ExcelRangeBase cell)
        {
            this.cell = cell;
        }

        public int Row => cell.Start.Row - 1;

        public int Column => cell.Start.Column - 1;

        public object Value => cell.Value;

        /// <summary>The value as the sheet shows it.</summary>
        public string StringValue => cell.Text ?? "";
    }
}
