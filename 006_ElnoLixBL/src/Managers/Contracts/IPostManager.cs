/*
 * Declares a user's post item operations: all items, items by status, one item by URN, a count of
 * processing items, paged document submissions, and recalling selected items. The getAll flag on
 * the two query methods is false by default.
 */
using System.Collections.Generic;
using System.Linq;
using ElnoLix.BL.Model;
using ElnoLix.CommonModels.Models;
using ElnoLix.DL;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IPostManager
    {
        IQueryable<PostItem> GetAllPostItemsByUser(UserProfile user, bool getAll = false);
        Paginator<DocumentSubmissionDetails> GetDocumentSubmissionsForUser(UserProfile user, int page, int numberOfItems, string orderBy, bool isAcsending, Dictionary<string, object> filters = null);
        PostItem GetPostItemByURN(string urn, UserProfile userProfile);
        RecallItemsModel RecallItemsApi(string[] selectedPostItems, UserProfile currentUser);
        IQueryable<PostItem> GetPostItemsByUserAndStatus(UserProfile user, PostStatusTypes status, bool getAll = false);
        int GetProcessingPostItemsCount(UserProfile userProfile);
    }
}
