/*
 * Status values run 1 to 5. InProcessing is 4, after Failed at 3, and Recall shows as Recalled.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum MatchAndMergeStatuses
    {
        [Description("Pending")]
        Pending = 1,

        [Description("Processed")]
        Processed = 2,

        [Description("Failed")]
        Failed = 3,

        [Description("In processing")]
        InProcessing = 4,

        [Description("Recalled")]
        Recall = 5
    }
}
