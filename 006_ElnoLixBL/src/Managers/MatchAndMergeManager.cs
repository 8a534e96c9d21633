/*
 * Exposes PDF match-and-merge through IMatchAndMergeManager by passing the target file, source
 * folder and page cap straight to its own PdfManipulator.
 */
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.PDF;

namespace ElnoLix.BL.Managers
{
    public class MatchAndMergeManager : IMatchAndMergeManager
    {
        private readonly PdfManipulator pdfManipulator;

        public MatchAndMergeManager()
        {
            pdfManipulator = new PdfManipulator();
        }

        public bool MatchAndMergePDF(string targetPDF, string sourceDir, int maxNumberOfPages = int.MaxValue)
        {
            return pdfManipulator.MatchAndMergePDF(targetPDF, sourceDir, maxNumberOfPages);
        }
    }
}
