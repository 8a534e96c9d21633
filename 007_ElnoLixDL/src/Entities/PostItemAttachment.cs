/*
 * One file attached to a post item, by live or archived item key, with its order, page count and
 * byte size.
 */
namespace ElnoLix.DL.Entities
{
    public class PostItemAttachment
    {
        public int Id { get; set; }
        public int? PostItemId { get; set; }
        public int? ArchivedPostItemId { get; set; }
        public string FileName { get; set; }
        public int OrderNumber { get; set; }
        public long PageCount { get; set; }
        public float FileSizeInBytes { get; set; }
    }
}
