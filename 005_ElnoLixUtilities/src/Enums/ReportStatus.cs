/*
 * Report progress states: New is 0, which is the default, and Failed is 3.
 */
namespace ElnoLix.Utilities.Enums
{
    public enum ReportStatus
    {
        New = 0,
        InProgress = 1,
        Finished = 2,
        Failed = 3
    }
}
