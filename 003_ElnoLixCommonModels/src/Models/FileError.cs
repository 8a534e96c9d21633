/*
 * Records why one file, or a page range of a split file, failed, keyed by its original name and
 * PDF id.
 */
using ElnoLix.Utilities.Enums;

namespace ElnoLix.CommonModels.Models
{
    public class FileError
    {
        public string OriginalFilename { get; set; }

        public string PDFId { get; set; }

        public int SplitStartPage { get; set; }

        public int SplitEndPage { get; set; }

        public string Reason { get; set; }
    }
}
