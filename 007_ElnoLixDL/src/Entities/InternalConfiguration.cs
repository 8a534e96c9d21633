/*
 * Holds a PAF query string and an optional minimum threshold value.
 */
namespace ElnoLix.DL.Entities
{
    public class InternalConfiguration
    {
        public int Id { get; set; }
        public string PAFQuery { get; set; }
        public double? PAFThresholdMin { get; set; }
    }
}
