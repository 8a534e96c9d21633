/*
 * Declares manifest operations: creating a RoyalMailManifest, saving post items under a batch id
 * for that manifest, and confirming the manifest.
 */
using ElnoLix.DL.Entities;
using System.Collections.Generic;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IRoyalMailManifestManager
    {
        RoyalMailManifest CreateRoyalMailManifest(RoyalMailManifest manifest);
        void SaveManifestBatch(RoyalMailManifest manifest, int royalMailBatchId, IEnumerable<PostItem> postItems);
        void ConfirmManifest(RoyalMailManifest manifest);
    }
}
