/*
 * Declares how document-submission processing is started and how a caller blocks for the result of
 * one submission.
 */
using ElnoLix.BL.Model;

namespace ElnoLix.BL.Invokers
{
    public interface IProcessDocumentSubmissionInvoker
    {
        void Invoke();
        ProcessDocumentSubmissionResult WaitForResult(int documentSubmissionId);
    }
}
