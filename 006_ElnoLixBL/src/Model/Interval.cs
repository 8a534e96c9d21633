/*
 * Integer start/end pair; nothing here orders or validates the two bounds.
 */
namespace ElnoLix.BL.Model
{
    public class Interval
    {
        public int Start { get; set; }
        public int End { get; set; }
    }
}
