using System.Collections.Generic;

namespace ElnoLix.CommonModels.Models
{
    /// <summary>
    /// The upload success result. Its lists start out empty, like those in ErrorResponse.
    /// </summary>
    public class SuccessResponse
    {
        public SuccessResponse()
        {
            ErrorsDescritions = new List<string>();
            ProcessedItems = new List<ProcessedItem>();
            FileErrors = new List<FileError>();
        }
        public int Processed { get; set; }

        public int Errors { get; set; }

        public int WaitingValidation { get; set; }

        // The field below is used in version >= 2.2
        public bool IsProcessingSplitDocument { get; set; }

        // The field below is used in version >= 2.2
        public List<string> ErrorsDescritions { get; set; }

        // The field below is used in version >= 2.2
        public List<ProcessedItem> ProcessedItems { get; set; }

        public List<FileError> FileErrors { get; set; }

        /// <summary>
        /// The number of items a split document produced. It is paired with
        /// IsProcessingSplitDocument.
        /// </summary>
        public int SplitTotalItemsCount { get; set; }

        /// <summary>
        /// A string here, while UploadFileSuccessResponse uses an int for the same name.
        /// </summary>
        public string DocumentSubmissionId { get; set; }
        public bool ShowSplitInfoModal { get; set; }

        public bool IsFirstItem { get; set; }
    }
}
