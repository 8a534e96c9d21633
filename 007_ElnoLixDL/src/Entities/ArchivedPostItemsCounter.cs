/*
 * Stored count of items for one user and status id, with its creation time.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class ArchivedPostItemsCounter
    {
        public int Id { get; set; }
        public Guid UserProfileId { get; set; }
        public int StatusId { get; set; }
        public int ItemsCount { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
