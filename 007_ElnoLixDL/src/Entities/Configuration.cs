using System.Collections.Generic;

namespace ElnoLix.DL.Entities
{
    public class Configuration
    {
        public int Id { get; set; }
        public int MaxNumberOfSheetSimplex { get; set; }
        public int MaxNumberOfSheetDuplex { get; set; }
        public double SheetWeightA4 { get; set; }
        public bool AutomaticBatchInProgress { get; set; }
        public int? ShareInterval { get; set; }
        public virtual BarcodeConfiguration DocumentIntegrityBarcodeConfig { get; set; }
        public virtual ICollection<QuantityConfig> QuantityConfigs { get; set; }
    }
}
