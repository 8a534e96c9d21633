/*
 * Declares two PostItem queries: fulfilled items, and items by current batch id.
 */
using ElnoLix.DL.Entities;
using System.Collections.Generic;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IPostItemBatchManager
    {
        IEnumerable<PostItem> GetFulfilledItems();
        IEnumerable<PostItem> GetItemsByCurrentBatchId(int batchId);
    }
}
