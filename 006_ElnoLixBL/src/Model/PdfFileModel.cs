/*
 * Pairs a PDF's unique reference number with its name and path.
 */
namespace ElnoLix.BL.Model
{
    public class PdfFileModel
    {
        public string UniqueReferenceNumber { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
    }
}
