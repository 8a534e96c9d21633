/*
 * Declares reprinting listed items for a user, returning a BatchModel.
 */
using ElnoLix.BL.Model;
using System;
using System.Collections.Generic;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface ITransferManager
    {
        BatchModel ReprintItems(List<string> itemIds, Guid userProfileId);
    }
}
