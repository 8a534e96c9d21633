/*
 * Holds the paths a file processing step works with: the file, its preflighted copy, the root
 * folder and the original file id.
 */
namespace ElnoLix.BL.Model.FileProcessing
{
    public class FileProcessingInfo
    {
        public string FilePath { get; set; }
        public string PreflightedFilePath { get; set; }
        public string OriginalFileId { get; set; }
        public string FileProcessingRootFolder { get; set; }
    }
}
