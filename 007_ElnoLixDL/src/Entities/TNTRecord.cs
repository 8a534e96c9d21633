/*
 * One record per box code and SSC: optional collection date, item quantity and a decimal weight.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class TNTRecord
    {
        public int Id { get; set; }
        public DateTime? CollectionDate { get; set; }
        public string BoxCode { get; set; }
        public string SSC { get; set; }
        public int ItemQuantity { get; set; }
        public decimal Weight { get; set; }
    }
}
