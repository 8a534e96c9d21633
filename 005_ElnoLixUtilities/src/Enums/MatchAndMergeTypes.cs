/*
 * Three match and merge modes numbered 1 to 3, each with the same text in Display and Description,
 * so the default value 0 matches no mode.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ElnoLix.Utilities.Enums
{
    public enum MatchAndMergeTypes
    {
        [Display(Name = "Match Address")]
        [Description("Match Address")]
        MatchAddress = 1,

        [Display(Name = "Match Identifier")]
        [Description("Match Identifier")]
        MatchIdentifier = 2,

        [Display(Name = "Secondary First")]
        [Description("Secondary First")]
        SecondaryFirst = 3
    }
}
