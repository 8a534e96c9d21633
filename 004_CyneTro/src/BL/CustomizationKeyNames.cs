/*
 * Holds composite-format key templates with two placeholders joined by pipes before a fixed
 * setting name, plus one plain literal value.
 */
namespace CyneTro.BL
{
    static class CustomizationKeyNames
    {
        /// <summary>
        /// In composite-format syntax, arguments a and b yield "a|b|WhiteZone_llx".
        /// </summary>
        public const string WhiteZone_llx = "{0}|{1}|WhiteZone_llx";
        public const string WhiteZone_lly = "{0}|{1}|WhiteZone_lly";
        public const string WhiteZone_urx = "{0}|{1}|WhiteZone_urx";
        public const string WhiteZone_ury = "{0}|{1}|WhiteZone_ury";

        public const string WatchZone_X = "{0}|{1}|WatchZone_X";
        public const string WatchZone_Y = "{0}|{1}|WatchZone_Y";
        public const string WatchZone_Width = "{0}|{1}|WatchZone_Width";
        public const string WatchZone_Height = "{0}|{1}|WatchZone_Height";

        public const string PageSizeCheck = "{0}|{1}|PageSizeCheck";
        /// <summary>
        /// Plain value with no placeholders.
        /// </summary>
        public const string ON = "ON";
    }
}
