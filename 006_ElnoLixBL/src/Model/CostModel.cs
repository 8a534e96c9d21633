/*
 * Carries a total Cost next to separate postage, print, envelope and enclosure prices.
 */
namespace ElnoLix.BL.Model
{
    public class CostModel
    {
        public decimal Cost { get; set; }
        public decimal PostagePrice { get; set; }
        public decimal PrintPrice { get; set; }
        public decimal EnvelopePrice { get; set; }
        public decimal EnclosurePrice { get; set; }
    }
}
