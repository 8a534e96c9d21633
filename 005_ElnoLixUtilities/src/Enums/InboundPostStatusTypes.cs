/*
 * Labels come from the Description attribute. Deleted holds 0, so an uninitialised field of this
 * type reads as Deleted. Values run from 0 to 6, ending with PendingRecieve.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Indicates the state of an Inbound Document
    /// </summary>
    public enum InboundPostStatusTypes
    {
        [Description("Deleted")]
        Deleted = 0,
        [Description("Awaiting Approval")]
        AwaitingApproval = 1,
        [Description("Received")]
        Received = 2,
        [Description("Read")]
        Read = 3,
        [Description("Original Requested")]
        OriginalRequested = 4,
        [Description("Original Retrieved")]
        OriginalRetrieved = 5,
        [Description("Pending Recieve")]
        PendingRecieve = 6
    }
}
