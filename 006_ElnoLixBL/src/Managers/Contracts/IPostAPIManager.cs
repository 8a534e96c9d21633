/*
 * Declares post batch and item operations: updating a batch's original file id, getting a split
 * configuration by tag, saving preferences from a PostBatchModel, batch lookup by client id or by
 * document submission, fast-track checks and approval for URN lists, URN to encoded id conversion,
 * hash uniqueness checks, and building and saving unsuccessful item models.
 */
using System.Collections.Generic;
using System.Linq;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IPostAPIManager
    {
        PostBatch UpdateOriginalFileId(int batchId, string originalFileId);
        SplitConfiguration GetSplitConfiguration(PostBatch submittedBatch, string tag);
        ElnoLix.DL.Entities.PostBatch SavePreferences(PostBatchModel model);
        PostBatch GetPostBatchId(string batchIdFromclient);
        string ApproveFastTrack(IEnumerable<string> selectedPostItems, System.Guid userProfileId);
        FastTrackItemsModel CanFastTrackItems(IEnumerable<string> selectedPostItems, System.Guid userProfileId);
        List<string> UrntoEncodedId(IEnumerable<string> urns);
        IQueryable<PostBatch> GetPostBatchesByDocumentSubmissionId(int documentSubmissionId);
        bool CheckUniqueness(string hash);
        /// <summary>
        /// postItemProcessInfo is optional and is null when omitted.
        /// </summary>
        PostItemModel GetErrorPostItemModel(string originalFileName, int batchId, int pageCount, ReasonTypes reasonType, string reason, PostItemProcessInfo postItemProcessInfo = null);
        void SaveUnsuccessfulItem(PostItemModel file);
    }
}
