/*
 * Pairs an extracted field name with its count of new lines.
 */
namespace ElnoLix.BL.Model
{
    public class ExtractedDataTotalViewModel
    {
        public string FieldName { get; set; }
        public int NewLinesCount { get; set; }
    }
}
