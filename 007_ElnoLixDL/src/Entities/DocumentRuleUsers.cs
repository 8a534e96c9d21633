/*
 * One user id in a rule's RuleUsers list; it holds only the Guid.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class DocumentRuleUsers
    {
        public int Id { get; set; }
        public Guid UserId { get; set; }
    }
}
