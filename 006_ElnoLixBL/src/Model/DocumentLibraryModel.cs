/*
 * Pairs a document's original file name with its S3Filename.
 */
namespace ElnoLix.BL.Model
{
    public class DocumentLibraryModel
    {
        public string OriginalFilename { get; set; }
        public string S3Filename { get; set; }
    }
}
