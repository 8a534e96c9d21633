/*
 * Links a live or archived post item, both nullable keys, to a batch id and batch file name.
 */
namespace ElnoLix.DL.Entities
{
    public class PostItemBatch
    {
        public int Id { get; set; }
        public int? PostItemId { get; set; }
        public int? ArchivedPostItemId { get; set; }
        public int BatchId { get; set; }
        public string BatchFileName { get; set; }
    }
}
