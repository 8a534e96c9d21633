/*
 * Four post types numbered 1 to 4, each with a Description label; 0 matches none.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum SendPostTypes
    {
        [Description("Stamps")]
        Stamps = 1,

        [Description("Franking machine")]
        FrankingMachine = 2,

        [Description("PPI (Pre-Paid Indicia)")]
        PPI = 3,

        [Description("Other")]
        Other = 4
    }
}
