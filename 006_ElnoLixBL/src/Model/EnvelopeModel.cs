/*
 * Describes an envelope by name, weight and maximum sheet count, with barcode and address
 * configurations, plus BaseModel's Id and timestamps.
 */
using ElnoLix.DL.Entities;

namespace ElnoLix.BL.Model
{
    public class EnvelopeModel : BaseModel
    {
        public string Name { get; set; }
        public decimal Weight { get; set; }
        public int MaxSheets { get; set; }
        public virtual BarcodeConfigurationModel BarcodeConfiguration { get; set; }
        public virtual AddressConfigurationModel AddressConfiguration { get; set; }
    }
}
