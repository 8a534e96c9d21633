/*
 * Declares sharing of data items, listed by URN, from the current user for a number of minutes.
 */
using ElnoLix.DL.Entities;
using System.Collections.Generic;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IDataItemShareManager
    {
        void ShareItems(List<string> urns, UserProfile currentUser, int minutes);
    }
}
