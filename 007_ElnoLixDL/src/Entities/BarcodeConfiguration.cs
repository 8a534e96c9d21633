/*
 * Stored placement of a barcode and of its white zone as float X, Y, width and height, plus the
 * IntegrityHRIDx and IntegrityHRIDy coordinates, with creation and update times.
 * Configuration.DocumentIntegrityBarcodeConfig points to one such row.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class BarcodeConfiguration
    {
        public int Id { get; set; }
        public float BarcodeX { get; set; }
        public float BarcodeY { get; set; }
        public float BarcodeWidth { get; set; }
        public float BarcodeHeight { get; set; }
        public float WhiteZoneX { get; set; }
        public float WhiteZoneY { get; set; }
        public float WhiteZoneWidth { get; set; }
        public float WhiteZoneHeight { get; set; }
        public float IntegrityHRIDx { get; set; }
        public float IntegrityHRIDy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
