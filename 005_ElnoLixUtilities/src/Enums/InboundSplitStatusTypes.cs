using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Indicates the state of an Inbound Split
    /// </summary>
    public enum InboundSplitStatusTypes
    {
        /// <summary>
        /// Numbering starts at 1, so 0 is not a defined split state.
        /// </summary>
        [Description("Split not started")]
        NotStarted = 1,
        [Description("Split in progress")]
        SplitInProgress = 2,
        [Description("Split completed")]
        SplitCompleted = 3,
        /// <summary>
        /// SelectedForUpload (4) comes before UploadedToS3 (5). Failed is 6.
        /// </summary>
        [Description("The split item is selected for upload to S3")]
        SelectedForUpload = 4,
        [Description("The split item is uploaded to S3")]
        UploadedToS3 = 5,
        [Description("The item could not be split")]
        Failed = 6,
        [Description("Split received")]
        SplitReceived = 7
    }
}
