/*
 * One transaction: amount, time, type id and reason, with nullable ids of an organization, a user,
 * a post item, an archived item and an inbound item. Only the user id has a navigation; the other
 * ids are plain columns.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class BalanceHistory
    {
        public int Id { get; set; }
        public decimal TransactionAmount { get; set; }
        public DateTime TransactionDate { get; set; }
        public int TransactionTypeId { get; set; }
        public string Reason { get; set; }
        public int? OrganizationId { get; set; }
        public Guid? UserProfileId { get; set; }
        public virtual UserProfile UserProfile { get; set; }
        public int? PostItemId { get; set; }
        public int? ArchivedPostItemId { get; set; }
        public int? InboundItemId { get; set; }
    }
}
