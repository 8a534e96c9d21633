/*
 * Links a team to a post box, by the box's Guid and the team's int id.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class PostBoxTeam
    {
        public int Id { get; set; }
        public Guid PostBoxId { get; set; }
        public int TeamId { get; set; }
        public virtual Team Team { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
