/*
 * Declares post item status handling: setting a production status on items with an optional user
 * id, listing items by post status, and setting handed-over dates.
 */
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using System;
using System.Collections.Generic;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IPostItemStatusManager
    {
        void SetPostItemProductionStatus(IEnumerable<PostItem> itemIds, ProductionStatusTypes status, Guid? userProfileId = default(Guid?));
        IEnumerable<PostItem> GetPostItemsByStatus(PostStatusTypes status);
        void SetHandedOverDate(IEnumerable<PostItem> items);
    }
}
