/*
 * Declares sharing of inbound post items with users: share queries by user or by item, paged
 * listing per user, marking a share read, a display string of shared users, and one combined share
 * and unshare call. The query and paging methods take includeDeleted, which is false by default.
 */
using System.Collections.Generic;
using System.Linq;
using ElnoLix.BL.Model;
using ElnoLix.CommonModels.Models;
using ElnoLix.DL;
using ElnoLix.Utilities.Enums;
using System;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IInboundShareManager
    {
        IQueryable<InboundPostItemShareModel> GetAllForUser(Guid shareWithUserId, bool includeDeleted = false);
        Paginator<InboundPostItemShareDetails> GetInboundItemsForUserPaging(Guid id, int page, int numberOfItems, string orderBy, bool isAcsending, Dictionary<string, object> filters = null, bool includeDeleted = false);
        void MarkAsRead(int postShareId);
        IQueryable<InboundPostItemShareModel> GetAllForItem(int inboundItemId, bool includeDeleted = false);
        string GetSharedUsersDisplay(int inboundItemId);
        /// <summary>
        /// shareType is ShareTypes.Inbound when omitted.
        /// </summary>
        void ShareUnshareWithUsers(int inboundItemId, Guid[] shareWithUserIds, UserProfileModel shareByUserProfile, ShareTypes shareType = ShareTypes.Inbound);
    }
}
