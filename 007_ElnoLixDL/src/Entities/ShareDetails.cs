/*
 * One row per user, by Guid UserId, with creation time and optional end and update times.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class ShareDetails
    {
        public int Id { get; set; }
        public Guid UserId { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
