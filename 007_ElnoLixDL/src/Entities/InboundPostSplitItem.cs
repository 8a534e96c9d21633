/*
 * Describes one document cut from an inbound post item by start and end page, with an optional
 * type, a name and an order number.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class InboundPostSplitItem
    {
        public int Id { get; set; }
        public int InboundPostItemId { get; set; }
        public int StartPage { get; set; }
        public int EndPage { get; set; }
        public int? InboundSplitDocumentTypeId { get; set; }
        public string DocumentName { get; set; }
        public DateTime CreatedDate { get; set; }
        public int OrderNumber { get; set; }
    }
}
