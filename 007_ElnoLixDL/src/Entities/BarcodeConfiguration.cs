namespace ElnoLix.DL.Entities
{
    public class BarcodeConfiguration
    {
        public int Id { get; set; }
        public float BarcodeX { get; set; }
        public float BarcodeY { get; set; }
        public float BarcodeWidth { get; set; }
        public float BarcodeHeight { get; set; }
    }
}
