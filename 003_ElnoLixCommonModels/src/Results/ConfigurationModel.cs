/*
 * Configuration values: sheet limits for simplex and duplex printing, a left-time string and a
 * count of days before deletion.
 */
namespace ElnoLix.CommonModels.Results
{
    public class ConfigurationModel
    {
        public int MaxNumberOfSheetSimplex { get; set; }

        public int MaxNumberOfSheetDuplex { get; set; }

        public string LeftTime { get; set; }

        public int DeleteAfterXday { get; set; }
    }
}
