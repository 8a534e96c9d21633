/*
 * Logs a status value for a live or archived post item with its creation time.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class PostStatusHistory
    {
        public int Id { get; set; }
        public int? PostItemId { get; set; }
        public int? ArchivedPostItemId { get; set; }
        public int StatusId { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
