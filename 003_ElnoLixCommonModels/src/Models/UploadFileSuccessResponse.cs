/*
 * Reports whether an upload succeeded, together with its document submission id.
 */
namespace ElnoLix.CommonModels.Models
{
    public class UploadFileSuccessResponse
    {
        public int DocumentSubmissionId { get; set; }
        public bool Success { get; set; }
    }
}
