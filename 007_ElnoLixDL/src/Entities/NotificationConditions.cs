/*
 * Two boolean condition flags, FistItemSend and FirstItemFail, keyed by id.
 */
namespace ElnoLix.DL.Entities
{
    public class NotificationConditions
    {
        public int Id { get; set; }
        public bool FistItemSend { get; set; }
        public bool FirstItemFail { get; set; }
    }
}
