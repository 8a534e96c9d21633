using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Inbound item statuses under the names the receive managers use; the numbers are those of
    /// <see cref="InboundPostStatusTypes"/>.
    /// </summary>
    public enum InboundStatusTypes
    {
        Received = InboundPostStatusTypes.Received,
        Read = InboundPostStatusTypes.Read,
        OriginalRequested = InboundPostStatusTypes.OriginalRequested,
        Retrieved = InboundPostStatusTypes.OriginalRetrieved,
        [Description("Error")]
        Error = InboundPostStatusTypes.AwaitingApproval
    }

    /// <summary>
    /// Inbound item status thresholds used by the share listings.
    /// </summary>
    public enum InboundPostItemStatusEnum
    {
        Captured = InboundPostStatusTypes.AwaitingApproval
    }

    /// <summary>
    /// Inbound split status thresholds used by the share listings.
    /// </summary>
    public enum InboundPostItemSplitStatusEnum
    {
        ReceiveCleansingPendingApproval = InboundSplitStatusTypes.SplitCompleted
    }
}
