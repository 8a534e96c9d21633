/*
 * Maps values to one-letter Description codes, with Z at 0 and A to L at 1 to 12.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum WhistlMonth
    {
        [Description("Z")]
        Z = 0,

        [Description("A")]
        A = 1,

        [Description("B")]
        B = 2,

        [Description("C")]
        C = 3,

        [Description("D")]
        D = 4,

        [Description("E")]
        E = 5,

        [Description("F")]
        F = 6,

        [Description("G")]
        G = 7,

        [Description("H")]
        H = 8,

        [Description("I")]
        I = 9,

        [Description("J")]
        J = 10,

        [Description("K")]
        K = 11,

        [Description("L")]
        L = 12,

        /// <summary>
        /// M breaks the run at 51, so 13 to 50 have no member and casting 13 here gives an unnamed
        /// value that prints as "13".
        /// </summary>
        [Description("M")]
        M = 51
    }
}
