/*
 * Stored cost table for one goods type id. It holds a fixed amount and a sheet limit, plus ten
 * decimals, one per quantity range named in the property, from From1To249 to the open-ended
 * From25000, with a creation time.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class Cogs
    {
        public int Id { get; set; }
        public int GoodsTypeId { get; set; }
        public int MaxNumberSheets { get; set; }
        public decimal Fixed { get; set; }
        public decimal From1To249 { get; set; }
        public decimal From250To499 { get; set; }
        public decimal From500To749 { get; set; }
        public decimal From750To999 { get; set; }
        public decimal From1000To1999 { get; set; }
        public decimal From2000To2499 { get; set; }
        public decimal From2500To4999 { get; set; }
        public decimal From5000To9999 { get; set; }
        public decimal From10000To24999 { get; set; }
        public decimal From25000 { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
