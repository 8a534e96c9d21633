namespace ElnoLix.DL.Entities
{
    public class PostItemAttachment
    {
        public int Id { get; set; }
        public int? PostItemId { get; set; }
        public int? ArchivedPostItemId { get; set; }
    }
}
