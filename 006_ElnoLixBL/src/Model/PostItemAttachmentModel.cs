/*
 * One attachment of a post item, with its file name, size in bytes as a float, page count as a
 * long and order position.
 */
namespace ElnoLix.BL.Model
{
    public class PostItemAttachmentModel
    {
        public int Id { get; set; }
        public int PostItemId { get; set; }
        public string FileName { get; set; }
        public float FileSizeInBytes { get; set; }
        public long PageCount { get; set; }
        public int OrderNumber { get; set; }
    }
}
