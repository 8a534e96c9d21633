using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Status of a document submission, in the order it passes through them: callers compare
    /// with &lt;= and &gt;=, so the numbers keep this order. A submission is Received after its
    /// preflight and before Processing (the wait for results expects this). A merge counts
    /// against its organisation's running limit from PreFlightProcessQueued up to Cancelled, so
    /// finished submissions and a merge still waiting for a slot (PossibleMerge) come after it.
    /// </summary>
    public enum DocumentSubmissionStatusTypes
    {
        Submitted = 1,
        Uploading = 3,
        Uploaded = 4,
        PreFlightProcessQueued = 5,
        Initializing = 6,
        PreFlightProcessingItems = 7,
        Preflighting = 8,
        PreflightingMerge = 9,
        ProcessingMerge = 10,
        Received = 11,
        Processing = 12,
        PreflightedInfo = 13,
        PreflightingCompleted = 14,
        ProcessingItems = 15,
        Cancelling = 16,
        Cancelled = 17,
        Processed = 18,
        ProcessedSuccessfully = 19,
        PossibleMerge = 20
    }
}
