/*
 * State of a pending batch: its name and item count, the IsBatching and CanBatch flags, and an
 * optional status id.
 */
namespace ElnoLix.BL.Model
{
    public class PendingBatchModel
    {
        public string BatchName { get; set; }
        public int ItemsCount { get; set; }
        public bool IsBatching { get; set; }
        public bool CanBatch { get; set; }
        public int? StatusId { get; set; }
    }
}
