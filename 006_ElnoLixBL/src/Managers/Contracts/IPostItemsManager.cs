/*
 * Declares sharing selected post items for a number of minutes, returning a string.
 */
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.CommonModels.Models;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IPostItemsManager
    {
        string ShareItems(string[] selectedPostItems, UserProfile currentUser, int minutes);
    }
}
