/*
 * Carries two sheet-count limits, one for simplex and one for duplex.
 */
namespace CyneTro.Models
{
    class ConfigurationModel
    {
        public int MaxNumberOfSheetSimplex { get; set; }
        public int MaxNumberOfSheetDuplex { get; set; }
    }
}
