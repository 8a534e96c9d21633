using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Members have no explicit values, so AllItems is 0 and ForApproval is 11. Inserting a member
    /// shifts every number below it.
    /// </summary>
    public enum PostStatusTypes
    {
        [Description("All Items")]
        AllItems,

        [Description("Post tray")]
        PostTray,

        [Description("Post room")]
        PostRoom,

        [Description("Post van")]
        PostVan,

        [Description("Post man")]
        PostMan,

        [Description("Posted")]
        Posted,

        [Description("Failed")]
        Failed,

        [Description("Returned")]
        Returned,

        /// <summary>
        /// The member is named WaitingValidation, but its label is "Awaiting approval".
        /// </summary>
        [Description("Awaiting approval")]
        WaitingValidation,

        [Description("Processing")]
        Processing,

        [Description("Pending Match and Merge")]
        PendingMatchAndMerge,

        [Description("For Approval")]
        ForApproval,
        Error = 12,
        ErrorRoom = 13,
        InProcess = 14,
        ProcessComplete = 15,
        QAComplete = 16,
        RejectedInsufficientFunds = 17,
        Submitted = 18,
        UndeliverableAsAddressed = 19,
        AwaitingPreviewApproval = 20,
        Delivered = 21,
        DropOffing = 22,
        Validating = 23,
        Validated = 24,
        QualityCheckFailed = 25
    }
}
