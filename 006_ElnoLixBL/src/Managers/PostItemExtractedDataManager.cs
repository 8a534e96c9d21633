/*
 * Stores and reads data extracted for post items through the inherited DbContext.
 */
using System.Collections.Generic;
using System.Linq;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;

namespace ElnoLix.BL.Managers
{
	public class PostItemExtractedDataManager : BaseManager, IPostItemExtractedDataManager
	{
		public void CreateItem(PostItemExtractedDataModel model)
		{
			// The model is mapped to a new entity and stamped with the UTC creation time, then
			// saved in its own SaveChanges call.
			var extractedData = Mapper.GetMappedObject<PostItemExtractedDataModel, PostItemExtractedData>(model);
			extractedData.CreatedDate = System.DateTime.UtcNow;
			DbContext.PostItemExtractedData.Add(extractedData);
			DbContext.SaveChanges();
		}

		public IEnumerable<PostItemExtractedData> GetPostItemExtractedDataByPostItemIds(List<int> postItemIds)
		{
			// Rows with no PostItemId are dropped before the cast to int. An empty id list gives
			// no rows.
			return DbContext.PostItemExtractedData.Where(x => x.PostItemId != null).Where(x => postItemIds.Contains((int)x.PostItemId));
		}

		public PostItemExtractedData GetPostItemExtractedDataByDataItemId(int dataItemId)
		{
			// Returns the first row for the data item, or null when there is none.
			return DbContext.PostItemExtractedData.FirstOrDefault(x => x.DataItemId == dataItemId);
		}
	}
}
