/*
 * Three-letter codes for document print types, with one code for each combination of side mode,
 * colour and priority.
 */
namespace ElnoLix.Utilities.Constant
{
    public static class OpusDocumentTypes
    {
        /// <summary>
        /// Each code reads as follows: the first letter is S or D for simplex or duplex, the second
        /// is C or M for colour or mono, and the third is 1, 2, P or E, so duplex mono eco is DME.
        /// </summary>
        public const string SimplexColour1st = "SC1";
        public const string SimplexColour2nd = "SC2";
        public const string SimplexColourPrio = "SCP";
        public const string SimplexColourEco = "SCE";

        public const string SimplexMono1st = "SM1";
        public const string SimplexMono2nd = "SM2";
        public const string SimplexMonoPrio = "SMP";
        public const string SimplexMonoEco = "SME";

        public const string DuplexColour1st = "DC1";
        public const string DuplexColour2nd = "DC2";
        public const string DuplexColourPrio = "DCP";
        public const string DuplexColourEco = "DCE";

        public const string DuplexMono1st = "DM1";
        public const string DuplexMono2nd = "DM2";
        public const string DuplexMonoPrio = "DMP";
        public const string DuplexMonoEco = "DME";
    }
}
