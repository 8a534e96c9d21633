/*
 * Lists post item states, each with a Description label. The early members trace tray, room, van
 * and postman stages, and the later explicit members cover errors, processing, submission,
 * delivery and validation.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Members up to ForApproval have no explicit values, so AllItems is 0 and ForApproval is 11.
    /// Inserting a member shifts every number below it.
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
        /// WaitingValidation at 8 is labelled Awaiting approval. ForApproval at 11 and
        /// AwaitingPreviewApproval at 20 are separate values, so a label search for approval can
        /// match three members.
        /// </summary>
        [Description("Awaiting approval")]
        WaitingValidation,

        [Description("Processing")]
        Processing,

        [Description("Pending Match and Merge")]
        PendingMatchAndMerge,

        [Description("For Approval")]
        ForApproval,

        /// <summary>
        /// Error is set to 12, one past ForApproval, so the values stay contiguous. A member added
        /// above ForApproval would push ForApproval to 12, and it would share that value with
        /// Error, which C# allows without an error.
        /// </summary>
        [Description("Error")]
        Error = 12,

        [Description("Error room")]
        ErrorRoom = 13,

        [Description("In process")]
        InProcess = 14,

        [Description("Process complete")]
        ProcessComplete = 15,

        [Description("QA complete")]
        QAComplete = 16,

        [Description("Rejected for insufficient funds")]
        RejectedInsufficientFunds = 17,

        [Description("Submitted")]
        Submitted = 18,

        [Description("Undeliverable as addressed")]
        UndeliverableAsAddressed = 19,

        [Description("Awaiting preview approval")]
        AwaitingPreviewApproval = 20,

        [Description("Delivered")]
        Delivered = 21,

        [Description("Dropping off")]
        DropOffing = 22,

        [Description("Validating")]
        Validating = 23,

        [Description("Validated")]
        Validated = 24,

        [Description("Quality check failed")]
        QualityCheckFailed = 25
    }
}
