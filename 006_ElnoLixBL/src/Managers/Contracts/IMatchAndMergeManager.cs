/*
 * Declares merging PDFs from a directory into a target, returning bool.
 */
namespace ElnoLix.BL.Managers.Contracts
{
    public interface IMatchAndMergeManager
    {
        bool MatchAndMergePDF(string targetPDF, string sourceDir, int maxNumberOfPages = int.MaxValue);
    }
}
