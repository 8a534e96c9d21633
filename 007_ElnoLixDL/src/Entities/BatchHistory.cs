/*
 * One status move of a batch, from one status id to another, by a user. It also holds an optional
 * equipment id, issue text, a reprint flag and a time.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class BatchHistory
    {
        public int Id { get; set; }
        public int BatchId { get; set; }
        public Guid UpdatedByUserProfileId { get; set; }
        public int FromStatusId { get; set; }
        public int ToStatusId { get; set; }
        public int? EquipmentId { get; set; }
        public string BatchIssue { get; set; }
        public bool NeedReprinting { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
