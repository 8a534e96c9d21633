/*
 * Named team in an organization, by OrganizationId, holding its TeamMember rows as a lazily
 * loadable collection.
 */
using System.Collections.Generic;

namespace ElnoLix.DL.Entities
{
    public class Team
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int OrganizationId { get; set; }
        public virtual ICollection<TeamMember> TeamMembers { get; set; }
    }
}
