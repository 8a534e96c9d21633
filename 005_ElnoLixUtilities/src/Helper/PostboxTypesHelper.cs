/*
 * Groups SplitTypes values into fixed lookup sets that overlap, with MergeAndEmail belonging to
 * the letter, email and merge sets at once.
 */
using ElnoLix.Utilities.Enums;

namespace ElnoLix.Utilities.Helper
{
    public static class PostboxTypesHelper
    {
        public static readonly SplitTypes[] LetterTypes = { SplitTypes.NoSplit, SplitTypes.Page, SplitTypes.Keyword, SplitTypes.Merge,SplitTypes.MergeAndEmail };

        public static readonly SplitTypes[] EmailTypes = { SplitTypes.Email, SplitTypes.MergeAndEmail };

        public static readonly SplitTypes[] MergeLetterTypes = { SplitTypes.Merge, SplitTypes.MergeAndEmail };

        /// <summary>
        /// Holds the LetterTypes values minus the two merge types.
        /// </summary>
        public static readonly SplitTypes[] SplitLetterTypes = { SplitTypes.Keyword, SplitTypes.NoSplit, SplitTypes.Page };
    }
}
