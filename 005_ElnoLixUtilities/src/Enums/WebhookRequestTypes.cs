/*
 * Four webhook request states numbered 1 to 4, each with a Description equal to its name.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum WebhookRequestTypes
    {
        [Description("Pending")]
        Pending = 1,

        [Description("Completed")]
        Completed = 2,

        [Description("Failed")]
        Failed = 3,

        [Description("Retry")]
        Retry = 4,
    }
}
