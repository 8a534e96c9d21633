using System.ComponentModel.DataAnnotations.Schema;

namespace ElnoLix.DL.Entities
{
    public class ArchivedPostItem : PostItemBase
    {
        public int PostBatchId { get; set; }
        [ForeignKey("PostBatchId")]
        public virtual ArchivedPostBatch ArchivedPostBatch { get; set; }
        public bool Archived => true;
        public override PostBatchBase PostItemPostBatch => ArchivedPostBatch;
    }
}
