/*
 * One named value read from a page of a post item, keyed by live or archived item id and an
 * optional data item id.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class PostItemExtractedData
    {
        public int Id { get; set; }
        public int? PostItemId { get; set; }
        public int? ArchivedPostItemId { get; set; }
        public int? DataItemId { get; set; }
        public string FieldName { get; set; }
        public string Value { get; set; }
        public int PageNumber { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
