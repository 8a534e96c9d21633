using System;
using System.Collections.Generic;
using System.Linq;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Managers
{
    /// <summary>
    /// The data items an administrator (the organisation's) and a super user (his own, his
    /// users' and his teams') see.
    /// </summary>
    public partial class DataItemManager
    {
        private IEnumerable<DataItem> GetDataItemsForAdministrator(int organizationId, MatchAndMergeStatuses status)
        {
            return DbContext.DataItems.Where(x => x.PostBatch.UserProfile.OrganizationId == organizationId && x.MatchAndMergeStatus == status);
        }

        private IEnumerable<DataItem> GetDataItemsForSuperUser(Guid userId, MatchAndMergeStatuses status)
        {
            var usersItems = DbContext.DataItems.Where(x => (x.PostBatch.PostedByUserProfileId == userId || x.PostBatch.UserProfile.SuperUserId == userId)
                                                            && x.MatchAndMergeStatus == status);
            return usersItems.Union(GetDataItemsForRegularUser(userId, status));
        }
    }
}
