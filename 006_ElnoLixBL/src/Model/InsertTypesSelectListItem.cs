/*
 * A select-list entry with text, a value and a weight stored as a string.
 */
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Model
{
    public class InsertTypesSelectListItem
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public string Weight { get; set; }
    }
}
