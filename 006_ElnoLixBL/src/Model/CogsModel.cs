/*
 * Holds one cost table row for a goods type: a fixed charge, a sheet limit, a decimal price for
 * each quantity band named by its bounds, and the creation date.
 */
using ElnoLix.Utilities.Enums;
using System;

namespace ElnoLix.BL.Model
{
    public class CogsModel
    {
        public int Id { get; set; }
        public int MaxNumberSheets { get; set; }
        public GoodsTypes GoodsType { get; set; }
        public decimal Fixed { get; set; }
        /// <summary>
        /// Band prices are plain decimals, so nothing here checks that bands are contiguous,
        /// non-negative or ordered in any way.
        /// </summary>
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
