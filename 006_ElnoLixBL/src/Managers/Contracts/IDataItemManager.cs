/*
 * Declares data item operations for match-and-merge work and item management. Primary and
 * secondary items are fetched per MatchAndMergeTypes value, their status is set in bulk, and items
 * are paged for a user, looked up or recalled by URN lists.
 */
using System.Collections.Generic;
using System.Linq;
using ElnoLix.DL;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IDataItemManager
    {
        IEnumerable<DataItem> GetPrimaryDataItemsByType(MatchAndMergeTypes type);
        IEnumerable<DataItem> GetSecondaryDataItemsByType(MatchAndMergeTypes type);
        void UpdateDataItemStatus(List<DataItem> items, MatchAndMergeStatuses status);
        /// <summary>
        /// The filters parameter defaults to null when omitted, and tempPermissions is passed
        /// through beside the user profile.
        /// </summary>
        Paginator<DataItem> GetDataItemsPaginated(UserProfile userProfile
            , bool tempPermissions
            , int page
            , int numberOfItems
            , string orderBy
            , bool isAcsending
            , Dictionary<string, object> filters = null);
        void RecallItemsByUrn(List<string> dataItemUrns);
        IQueryable<DataItem> GetDataItemsByUrn(List<string> urns);
    }
}
