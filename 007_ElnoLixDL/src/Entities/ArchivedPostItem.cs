using System.ComponentModel.DataAnnotations.Schema;

namespace ElnoLix.DL.Entities
{
    public class ArchivedPostItem : PostItemBase
    {
        public int PostBatchId { get; set; }
        [ForeignKey("PostBatchId")]
        public virtual ArchivedPostBatch ArchivedPostBatch { get; set; }
        // Stored, so that queries (the mappings' projections) can read it; always true.
        public bool Archived { get => true; private set { } }
        public override PostBatchBase PostItemPostBatch => ArchivedPostBatch;
    }
}
