/*
 * A code and description pair; EmailNotificationType holds a collection of these.
 */
namespace ElnoLix.DL.Entities
{
    public class EmailNotificationField
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
