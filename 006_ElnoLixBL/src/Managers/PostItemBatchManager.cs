/*
 * Returns two unexecuted post item queries: items whose production status is Fulfilled, and items
 * in a given current batch. The database is queried only when callers enumerate them.
 */
using System.Collections.Generic;
using System.Linq;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.DL.Entities;

namespace ElnoLix.BL.Managers
{
	public class PostItemBatchManager : BaseManager, IPostItemBatchManager
	{
		public IEnumerable<PostItem> GetFulfilledItems()
		{
			return DbContext.PostItems.Where(x => x.ProductionStatusId == (int)ElnoLix.Utilities.Enums.ProductionStatusTypes.Fulfilled);
		}

		public IEnumerable<PostItem> GetItemsByCurrentBatchId(int batchId)
		{
			return DbContext.PostItems.Where(x => x.CurrentBatchId == batchId);

		}
	}
}
