/*
 * One share of an inbound post item, carrying the item's id, optionally the loaded item itself,
 * and read and deletion flags.
 */
using System;

namespace ElnoLix.CommonModels.Models
{
    public class InboundPostItemShareDetails
    {
        public int Id { get; set; }
        public int InboundPostItemId { get; set; }
        public InboundPostItemDetails InboundPostItem { get; set; }
        public bool IsRead { get; set; }
        public DateTime? ReadDateTime { get; set; }
        public DateTime? CreatedDate { get; set; }
        public bool IsDeleted { get; set; }
    }
}
