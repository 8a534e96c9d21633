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
    }
}
