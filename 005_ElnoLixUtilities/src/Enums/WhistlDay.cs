/*
 * Maps values 1 to 31 to one-character codes held in Description: letters A to Z for 1 to 26, then
 * digits 2 to 6 for 27 to 31. Reading the Description of a value gives its code, so value 15 gives
 * "O" and value 28 gives "3"; 0 matches no member.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum WhistlDay
    {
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

        [Description("M")]
        M = 13,

        [Description("N")]
        N = 14,

        [Description("O")]
        O = 15,

        [Description("P")]
        P = 16,

        [Description("Q")]
        Q = 17,

        [Description("R")]
        R = 18,

        [Description("S")]
        S = 19,

        [Description("T")]
        T = 20,

        [Description("U")]
        U = 21,

        [Description("V")]
        V = 22,

        [Description("W")]
        W = 23,

        [Description("X")]
        X = 24,

        [Description("Y")]
        Y = 25,

        [Description("Z")]
        Z = 26,

        /// <summary>
        /// After Z the codes switch to digits starting at 2, not 0 or 1, so value 27 gives "2" and
        /// value 31 gives "6"; the names spell the digits out because a C# identifier cannot be a
        /// bare digit.
        /// </summary>
        [Description("2")]
        Two = 27,

        [Description("3")]
        Three = 28,

        [Description("4")]
        Four = 29,

        [Description("5")]
        Five = 30,

        [Description("6")]
        Six = 31
    }
}
