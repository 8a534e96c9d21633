/*
 * Gives the stages of an email, each with a Description label. Values 0 to 3 follow sending, 10
 * marks failure, and 11 to 13 cover creating a post item from the email.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum EmailStatusTypes
    {
        [Description("Created")]
        Created = 0,

        [Description("Sending in progress")]
        SendingInProgress = 1,

        [Description("Sent")]
        Sent = 2,

        [Description("Opened")]
        Opened = 3,

        [Description("Failed")]
        Failed = 10,

        [Description("Creating PostItem")]
        ConvertToLetterInProgress = 11,

        [Description("Created PostItem")]
        ConvertedToLetter = 12,

        [Description("Create PostItem Failed")]
        ConvertToLetterFailed = 13,

    }
}
