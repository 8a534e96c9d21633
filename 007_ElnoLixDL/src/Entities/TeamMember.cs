/*
 * Links a Team, by TeamId, to a UserProfile, by Guid UserProfileId, with its creation time and a
 * permission set stored in the same row.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class TeamMember
    {
        public int Id { get; set; }
        public int TeamId { get; set; }
        public virtual Team Team { get; set; }
        public Guid UserProfileId { get; set; }
        public virtual UserProfile UserProfile { get; set; }
        public virtual TeamMemberPermission Permission { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
