/*
 * Holds limits for simplex and duplex sheet counts, a LeftTime string and a day count. Its
 * declaration has no IBaseModel, so BinaryFileProvider cannot store it.
 */
using System;

namespace CyneTro.MemoryCacheProviders.Models
{
    public class Configuration
    {
        public int Id { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public int MaxNumberOfSheetSimplex { get; set; }
        public int MaxNumberOfSheetDuplex { get; set; }
        public string LeftTime { get; set; }
        public int DeleteAfterXday { get; set; }
    }
}
