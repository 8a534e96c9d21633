/*
 * Holds a quantity for a job id, with a sort order and creation and update times.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class QuantityConfig
    {
        public int Id { get; set; }
        public string JobID { get; set; }
        public int Quantity { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public int Order { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
