/*
 * Names file extensions with Description labels, numbered 1 to 7, so the default value 0 matches
 * no member.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum FileTypes
    {
        [Description("Text file")]
        txt = 1,

        [Description("Csv file")]
        csv = 2,

        [Description("Pdf file")]
        pdf = 3,

        [Description("Doc file")]
        doc = 4,

        [Description("Docx file")]
        docx = 5,

        [Description("Xls file")]
        xls = 6,

        [Description("Xlsx file")]
        xlsx = 7,
    }
}
