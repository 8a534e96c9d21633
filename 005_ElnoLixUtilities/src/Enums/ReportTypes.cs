/*
 * Report kinds with Description labels. Post item reports take 1 and 2 and email reports take 10
 * and 11, leaving 3 to 9 unused.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum ReportTypes
    {
        [Description("Post Item Daily Auto")]
        PostItemDailyAuto = 1,

        [Description("Post Item Daily Manual")]
        PostItemDailyManual = 2,

        [Description("Email Submission Report")]
        EmailSubmissionReport = 10,

        [Description("Email Item Report")]
        EmailItemReport = 11,
    }
}
