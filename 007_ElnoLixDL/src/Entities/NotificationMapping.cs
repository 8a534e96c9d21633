/*
 * Maps a notification to an organization, one pair per row, with an Organization navigation
 * property.
 */
namespace ElnoLix.DL.Entities
{
    public class NotificationMapping
    {
        public int Id { get; set; }
        public int NotificationId { get; set; }
        public int OrganizationId { get; set; }
        public virtual Organization Organization { get; set; }
    }
}
