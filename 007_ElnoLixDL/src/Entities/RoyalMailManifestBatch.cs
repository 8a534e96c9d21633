/*
 * Links a manifest to a Royal Mail batch, one pair per row.
 */
namespace ElnoLix.DL.Entities
{
    public class RoyalMailManifestBatch
    {
        public int Id { get; set; }
        public int RoyalMailManifestId { get; set; }
        public int RoyalMailBatchId { get; set; }
    }
}
