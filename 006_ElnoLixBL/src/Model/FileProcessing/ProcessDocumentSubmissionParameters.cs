/*
 * Names the document submission to process by its integer id and nothing else.
 */
namespace ElnoLix.BL.Model.FileProcessing
{
    public class ProcessDocumentSubmissionParameters
    {
        public int DocumentSubmissionId { get; set; }
    }
}
