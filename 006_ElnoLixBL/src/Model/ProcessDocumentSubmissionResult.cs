/*
 * Bundles an integer status code, a SuccessResponse payload and a message for one document
 * submission.
 */
using ElnoLix.CommonModels.Models;

namespace ElnoLix.BL.Model
{
    public class ProcessDocumentSubmissionResult
    {
        public int StatusCode { get; set; }
        public SuccessResponse Response { get; set; }
        public string Message { get; set; }

    }
}
