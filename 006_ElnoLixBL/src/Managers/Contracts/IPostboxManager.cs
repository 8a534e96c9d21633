/*
 * Declares postbox operations keyed by Guid: active postbox lookups by user and by name, lookup by
 * id, saving (which returns a Guid), updating, deletion returning a string, and setting, removing
 * or reading a user's default postbox.
 */
using ElnoLix.DL.Entities;
using System;
using System.Linq;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IPostboxManager
    {
        IQueryable<PostBox> GetActivePostboxes(Guid? userProfileId);
        PostBox GetActivePostbox(Guid? userProfileId, string name);
        PostBox GetPostBoxById(Guid? id);
        Guid Save(Guid UserProfileId, PostBox postBox);        
        void Update(PostBox postBox, Guid? UserProfileId = default(Guid?));
        void SetUserDefaultPostbox(Guid userProfileId, Guid defaultPostboxId);
        void RemoveUserDefaultPostbox(Guid userProfileId);
        PostBox GetUserDefaultPostbox(Guid userProfileId);
        string Delete(Guid id);
    }
}
