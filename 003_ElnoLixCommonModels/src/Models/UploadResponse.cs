/*
 * Upload result that combines a success flag, counters, status text and code, error lists,
 * processed items and split-document details.
 */
using ElnoLix.CommonModels.Models;
using System.Collections.Generic;

namespace ElnoLix.CommonModels.Models
{
    public class UploadResponse
    {
        /// <summary>
        /// Starts ProcessedItems and FileErrors empty and StatusCode at zero. ErrorsDescritions is
        /// not set here and stays null until it is assigned.
        /// </summary>
        public UploadResponse()
        {
            ProcessedItems = new List<ProcessedItem>();
            FileErrors = new List<FileError>();
            StatusCode = 0;
        }

        public bool IsSuccess { get; set; }

        public int Processed { get; set; }

        public int Pending { get; set; }

        public int Errors { get; set; }

        public string Status { get; set; }
        public int StatusCode { get; set; }

        public string Message { get; set; }

        // The field below is used in version >= 2.2
        public List<string> ErrorsDescritions { get; set; }
        // The field below is used in version >= 2.2
        public List<ProcessedItem> ProcessedItems { get; set; }

        public List<FileError> FileErrors { get; set; }

        public bool IsProcessingSplitDocument { get; set; }

        public int SplitTotalItemsCount { get; set; }

        public bool ShowSplitInfoModal { get; set; }

        /// <summary>
        /// Holds the submission id as a string, while UploadFileSuccessResponse carries it as an
        /// int.
        /// </summary>
        public string DocumentSubmissionId { get; set; }

        public bool IsFirstItem { get; set; }
    }
}
