/*
 * Tracks one document during processing, with its name and path, validity, address details, an
 * error type and message, and its page size.
 */
using ElnoLix.Utilities.Enums;

namespace ElnoLix.CommonModels.Models
{
    public class ProcessingDoc
    {
        public string FileName { get; set; }

        public string FilePath { get; set; }

        public bool IsValid { get; set; }

        public string Address { get; set; }

        public string Recipient { get; set; }

        public string PostCode { get; set; }

        /// <summary>
        /// If this is never set, it holds the ReasonTypes member whose value is zero.
        /// </summary>
        public ReasonTypes AppErrorType { get; set; }

        public string Error { get; set; }

        public string OriginalFileName { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
