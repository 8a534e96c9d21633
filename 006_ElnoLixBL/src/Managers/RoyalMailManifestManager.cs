/*
 * Stores Royal Mail manifests and links post items to manifest batches through the DbContext.
 * Creating a manifest does nothing if a row with the same ManifestId exists, and the stored row is
 * re-read with its Status loaded. Saving a batch inserts the batch row first, so that its key can
 * be written onto the post items with raw SQL. Confirming a manifest finds it by ManifestId and
 * sets its status id to 2; if no row is found, nothing happens.
 */
using ElnoLix.DL.Entities;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

namespace ElnoLix.BL.Managers
{
    public class RoyalMailManifestManager : BaseManager, Contracts.IRoyalMailManifestManager
    {
        public RoyalMailManifest CreateRoyalMailManifest(RoyalMailManifest manifest)
        {
            var existing = DbContext.RoyalMailManifests.FirstOrDefault(x => x.ManifestId == manifest.ManifestId);
            if (existing == null)
            {
                DbContext.RoyalMailManifests.Add(manifest);
                DbContext.SaveChanges();
            }

            // Returns the stored row rather than the argument, so an existing manifest comes back
            // as saved, not as passed in.
            return DbContext.RoyalMailManifests.Include(x => x.Status).FirstOrDefault(x => x.ManifestId == manifest.ManifestId);
        }

        public void SaveManifestBatch(RoyalMailManifest manifest, int royalMailBatchId, IEnumerable<PostItem> postItems)
        {
            var manifestBatch = DbContext.RoyalMailManifestBatches.Add(new RoyalMailManifestBatch
            {
                RoyalMailManifestId = manifest.Id,
                RoyalMailBatchId = royalMailBatchId
            });

            // This save must happen before the UPDATE so that manifestBatch.Id holds the new row's
            // key.
            DbContext.SaveChanges();

            // Ids are joined into the IN list, for example ids 3, 7 and 9 give "3, 7, 9".
            var postItemsIds = string.Join(", ", postItems.Select(x => x.Id).ToList());

            DbContext.Database.ExecuteSqlCommand($@"UPDATE PostItems
                   SET RoyalMailManifestBatchId = @batchId
                   WHERE Id in ({postItemsIds})", new SqlParameter("@batchId", manifestBatch.Id));

            DbContext.SaveChanges();
        }

        public void ConfirmManifest(RoyalMailManifest manifest)
        {
            var dbManifest = DbContext.RoyalMailManifests.Include(x => x.Status).FirstOrDefault(x => x.ManifestId == manifest.ManifestId);
            if (dbManifest == null)
            {
                return;
            }

            dbManifest.StatusId = 2;
            DbContext.Entry(dbManifest).State = System.Data.Entity.EntityState.Modified;
            DbContext.SaveChanges();
        }
    }
}
