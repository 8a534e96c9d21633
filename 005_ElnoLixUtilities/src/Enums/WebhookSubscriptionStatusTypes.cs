/*
 * Five subscription states numbered 1 to 5, each labelled by Description; only the first two
 * labels differ from their names, in spacing and case.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum WebhookSubscriptionStatusTypes
    {
        [Description("Intent to receive")]
        IntentToReceive = 1,

        [Description("Intent to receive in progress")]
        IntentToReceiveInProgress = 2,

        [Description("OK")]
        OK = 3,

        [Description("Retry")]
        Retry = 4,

        [Description("Disabled")]
        Disabled = 5,
    }
}
