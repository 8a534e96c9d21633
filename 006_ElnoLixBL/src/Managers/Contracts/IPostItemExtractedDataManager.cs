/*
 * Declares extracted data lookups for a list of post item ids, or by data item id.
 */
using ElnoLix.DL.Entities;
using System.Collections.Generic;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IPostItemExtractedDataManager
    {
        IEnumerable<PostItemExtractedData> GetPostItemExtractedDataByPostItemIds(List<int> postItemIds);
        PostItemExtractedData GetPostItemExtractedDataByDataItemId(int dataItemId);
    }
}
