/*
 * Declares operations on inbound post items: user access checks, queries by organization, id or
 * reference string, paged listing, read and unread marking, charging, updating, requesting
 * originals and sharing with support. Items are addressed either by int id or by string URN, and
 * the two HasInboundOrSharedAccessToItem overloads take one form each.
 */
using System.Collections.Generic;
using System.Linq;
using ElnoLix.BL.Model;
using ElnoLix.CommonModels.Models;
using ElnoLix.DL;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities;
using System;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IInboundManager
    {
        bool HasInboundOrSharedAccess(UserProfile user);
        bool HasInboundAccess(UserProfile user);
        IQueryable<InboundPostItemModel> GetAllForOrganization(int organizationId);
        InboundPostItemModel GetById(int id);
        InboundPostItemModel GetByUniqueNumberReference(string referenceNumber);
        bool ChargeAccountForItem(int inboundItemId);
        /// <summary>
        /// When omitted, paging starts at page 1 with 10 items, and orderBy and filters are null.
        /// </summary>
        Paginator<InboundPostItemDetails> GetInboundItemsForOrganizationPaging(int organizationId, int page = 1, int numberOfItems = 10, string orderBy = null, bool IsAcsending = false, Dictionary<string, object> filters = null);
        bool HasInboundOrSharedAccessToItem(UserProfile user, int itemId);
        bool HasInboundOrSharedAccessToItem(UserProfile user, string urn);
        void MarkAsRead(string urn, UserProfile user);
        void Update(InboundPostItemModel model);
        string MarkAsUnread(string[] selecteditems, System.Guid userProfileId);
        IEnumerable<string> RequestOriginals(string[] selecteditems, UserProfile userProfile);
        /// <summary>
        /// minutes is optional and is null when omitted.
        /// </summary>
        void ShareItemsWithSupport(string[] selectedPostItems, UserProfile currentUser, Nullable<int> minutes = default(Nullable<int>));
    }
}
