/*
 * Response body for a failed upload, holding a message, counters, and lists of textual, per-item
 * and per-file error details.
 */
using System.Collections.Generic;

namespace ElnoLix.CommonModels.Models
{
    public class ErrorResponse
    {
        /// <summary>
        /// Starts all three lists empty rather than null, so callers can add to them or enumerate
        /// them at once, though the setters can still replace them with null.
        /// </summary>
        public ErrorResponse()
        {
            ErrorsDescritions = new List<string>();
            ProcessedItems = new List<ProcessedItem>();
            FileErrors = new List<FileError>();
        }

        public string Message { get; set; }

        public int Processed { get; set; }

        public int Errors { get; set; }

        public int WaitingValidation { get; set; }

        // The field below is used in version >= 2.2
        public List<string> ErrorsDescritions { get; set; }

        // The field below is used in version >= 2.2
        public List<ProcessedItem> ProcessedItems { get; set; }

        public List<FileError> FileErrors { get; set; }
    }
}
