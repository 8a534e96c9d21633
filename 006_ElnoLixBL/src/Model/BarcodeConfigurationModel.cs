/*
 * Stores float position values for a barcode, a white zone and the IntegrityHRID point, and sizes
 * for the barcode and white zone; nothing here applies units, ranges or checks.
 */
namespace ElnoLix.BL.Model
{
    public class BarcodeConfigurationModel : BaseModel
    {
        public float BarcodeWidth { get; set; }
        public float BarcodeHeight { get; set; }
        public float BarcodeX { get; set; }
        public float BarcodeY { get; set; }
        public float WhiteZoneX { get; set; }
        public float WhiteZoneY { get; set; }
        public float WhiteZoneWidth { get; set; }
        public float WhiteZoneHeight { get; set; }
        public float IntegrityHRIDx { get; set; }
        public float IntegrityHRIDy { get; set; }
    }
}
