/*
 * Declares batch operations: read batch actions and batches asynchronously, set and read batch
 * status, record status history and page through batch details. Lookups by id or batch code return
 * tasks, while status changes and history creation are synchronous.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ElnoLix.BL.Model;
using ElnoLix.DL;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IBatchManager
    {
        Task<List<BatchAction>> GetBatchActions();
        Task<BatchAction> GetBatchActiobById(int batchActionId);
        Task<Batch> GetBatchById(int batchId);
        void SetBatchStatus(Batch batch, BatchStatus batchStatus);
        BatchStatus GetBatchStatusById(int id);

        /// <summary>
        /// Records one status move for a batch, from fromStatus to toStatus, with the user,
        /// equipment, an issue text and whether reprinting is needed.
        /// </summary>
        BatchHistory CreateBatchHistory(Batch batch, UserProfile userProfile, BatchStatusTypes fromStatus,
           BatchStatusTypes toStatus, Equipment equipment, string batchIssue,bool needReprinting);


        /// <summary>
        /// Paging takes a page number, page size, sort column and direction, plus a name-to-value
        /// filter dictionary.
        /// </summary>
        Paginator<BatchDetails> GetBatchesPaginated(int page, int numberOfItems, string orderBy, bool isAscending, Dictionary<string, object> filters);
        BatchHistory GetBatchHistoryById(int id);
        Task<Batch> GetBatchByBatchCode(string batchCode);
    }
}
