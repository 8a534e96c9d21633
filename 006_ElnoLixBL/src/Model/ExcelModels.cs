/*
 * Spreadsheet shapes for OpenXML work. RowModel holds cells ordered by number, each with a value
 * and a format. CellModel places a single value by row number and column string, together with an
 * OpenXML CellValues data type.
 */
using DocumentFormat.OpenXml.Spreadsheet;
using System.Collections.Generic;

namespace ElnoLix.BL.Model
{
    public class RowModel
    {
        public uint Order { get; set; }
        public IList<RowCellModel> Cells { get; set; }
    }

    public class RowCellModel
    {
        public uint Order { get; set; }
        public string Value { get; set; }
        public string Format { get; set; }
    }

    public class CellModel
    {
        /// <summary>
        /// uint matches the unsigned row indexes that OpenXML uses.
        /// </summary>
        public uint Row { get; set; }
        public string Col { get; set; }
        public string Value { get; set; }
        public CellValues DataType { get; set; }
    }
}
