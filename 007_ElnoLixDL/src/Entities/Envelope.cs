/*
 * Describes an envelope kind: its name, the most sheets it holds, its weight, and the address and
 * barcode configurations it references through navigation properties, with creation and update
 * times.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class Envelope
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int MaxSheets { get; set; }
        public decimal Weight { get; set; }
        public virtual AddressConfiguration AddressConfiguration { get; set; }
        public virtual BarcodeConfiguration BarcodeConfiguration { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
