/*
 * Groups submission type numbers, submission statuses and postbox split types into lookup sets and
 * arrays, so a caller can test a category with a single Contains call instead of comparing values
 * one by one. The categories overlap, so one value can pass several checks: mixed type 4, for
 * example, is both a letter-and-mixed type and an email type. Enum extensions add a description
 * text and a short postage class label.
 */
using System.Collections.Generic;

namespace ElnoLix.Utilities.Enums
{
    public static class SubmissionTypesHelper
    {
        //1 - postcards
        //2 - tri fold
        //3 - single sheet letter
        //4 - mixed
        //5 - email
        //6 - text message

        public static readonly HashSet<int> LetterOnlyTypes = new HashSet<int>()
        {
            1, 2, 3
        };

        /// <summary>
        /// Type 4 (mixed) is added to the three letter-only types, so a mixed submission passes
        /// letter checks that use this set.
        /// </summary>
        public static readonly HashSet<int> LetterAndMixedTypes = new HashSet<int>()
        {
            1, 2, 3, 4
        };

        /// <summary>
        /// Type 4 is also listed here, so a mixed submission passes both email and letter checks.
        /// The order of entries in a HashSet has no meaning.
        /// </summary>
        public static readonly HashSet<int> EmailTypes = new HashSet<int>()
        {
            5, 4
        };

        public static readonly HashSet<int> TextMessageTypes = new HashSet<int>()
        {
            6
        };
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// The Description text of an enum value, or its name where it has none.
        /// </summary>
        public static string GetDescription(this System.Enum value)
        {
            return Helper.TypeHelper.ToDescription(value);
        }

        public static string GetShortPostageClassName(this PostageTypes postageTypes)
        {
            switch (postageTypes)
            {
                case PostageTypes.FirstClass:
                    return "1st";
                case PostageTypes.SecondClass:
                    return "2nd";
                case PostageTypes.Eco:
                    return "Eco";
                case PostageTypes.Priority:
                    return "Priority";
                // Any PostageTypes value not matched above, including an undefined integer cast to
                // the enum, returns an empty string rather than throwing.
                default:
                    return string.Empty;
            }
        }
    }

    public static class SubmissionStatusHelper
    {
        /// <summary>
        /// The statuses are cast to int, so a caller holding a plain integer status can test
        /// membership with Contains without casting back to the enum.
        /// </summary>
        public static HashSet<int> FinishedStatuses = new HashSet<int>()
        {
            (int) SubmissionStatuses.Accepted,
            (int) SubmissionStatuses.Declined,
            (int) SubmissionStatuses.Error,
            (int) SubmissionStatuses.Frozen
        };

        public static HashSet<int> PausedStatuses = new HashSet<int>()
        {
            (int) SubmissionStatuses.Paused,
            (int) SubmissionStatuses.PreparationPaused
        };

        public static HashSet<int> ProcessingStatuses = new HashSet<int>()
        {
            (int) SubmissionStatuses.PreparationProcessing,
            (int) SubmissionStatuses.Processing
        };

        public static HashSet<int> SendingEmailsProcessStatuses = new HashSet<int>()
        {
            (int) SubmissionStatuses.SendingEmails,
            (int) SubmissionStatuses.EmailPaused
        };
    }
    
    public static class PostboxTypesHelper
    {
        /// <summary>
        /// EmailAndLetter appears here and in EmailTypes, MergeLetterTypes and MergeOrEmailTypes,
        /// so it passes both letter and email checks. SplitLetterTypes holds the letter types that
        /// are neither merged nor emailed.
        /// </summary>
        public static readonly SplitTypes[] LetterTypes = { SplitTypes.NoSplit, SplitTypes.Page, SplitTypes.Keyword, SplitTypes.Merge, SplitTypes.EmailAndLetter};
        public static readonly SplitTypes[] EmailTypes = { SplitTypes.Email, SplitTypes.EmailAndLetter};
        public static readonly SplitTypes[] MergeLetterTypes = { SplitTypes.Merge, SplitTypes.EmailAndLetter};
        public static readonly SplitTypes[] SplitLetterTypes = { SplitTypes.Keyword, SplitTypes.NoSplit, SplitTypes.Page};
        public static readonly SplitTypes[] MergeOrEmailTypes = { SplitTypes.Merge, SplitTypes.EmailAndLetter, SplitTypes.Email};
        /// <summary>
        /// Unlike EmailTypes, this leaves out EmailAndLetter, for checks that must match only pure
        /// email.
        /// </summary>
        public static readonly SplitTypes[] OnlyEmailTypes = { SplitTypes.Email};
        public static readonly SplitTypes[] TextMessageTypes = { SplitTypes.SMS};
    }
}
