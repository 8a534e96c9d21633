/*
 * Records one production status change of a post item; FromStatusId is nullable for a change with
 * no earlier status, while ToStatusId is required.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class PostItemProductionStatusHistory
    {
        public int Id { get; set; }
        public int? PostItemId { get; set; }
        public int? ArchivedPostItemId { get; set; }
        public int? FromStatusId { get; set; }
        public int ToStatusId { get; set; }
        public Guid? UpdatedByUserProfileId { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
