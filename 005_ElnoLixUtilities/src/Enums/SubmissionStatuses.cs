/*
 * Numbered states of a submission, running 1 to 10 with no gaps; each paused state directly
 * follows its running one.
 */
namespace ElnoLix.Utilities.Enums
{
    public enum SubmissionStatuses
    {
        PreparationProcessing = 1,
        PreparationPaused = 2,
        Processing = 3,
        Paused = 4,
        SendingEmails = 5,
        EmailPaused = 6,
        Accepted = 7,
        Declined = 8,
        Error = 9,
        Frozen = 10
    }
}
