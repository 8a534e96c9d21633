/*
 * Looks up user profiles in the database by email or id and maps them to models.
 */
using ElnoLix.BL.Model;
using System;
using System.Linq;

namespace ElnoLix.BL.Managers.API
{
    public class UserProfileAPIManager : BaseManager
    {
        public UserProfileModel GetUserProfileByName(string userName)
        {
            // Both sides are lowercased, so the name is matched against the stored email
            // regardless of case, and the first match is taken.
            var user = this.DbContext.UserProfiles.FirstOrDefault(u => u.Email.ToLower() == userName.ToLower());
            return this.Mapper.GetMappedObject<DL.Entities.UserProfile, UserProfileModel>(user);
        }

        public Guid? GetUserProfileIdByEmail(string email)
        {
            var user = this.DbContext.UserProfiles.FirstOrDefault(u => u.Email.ToLower() == email.ToLower());
            if (user == null)
            {
                return null;
            }

            return user.Id;
        }

        public bool IsUserActive(string userName)
        {
            var user = this.DbContext.UserProfiles.FirstOrDefault(u => u.Email.ToLower() == userName.ToLower());
            // A missing user and any status other than Active both give false.
            if (user == null || user.UserStatusId != (int)ElnoLix.Utilities.Enums.UserStatusTypes.Active)
            {
                return false;
            }

            return true;
        }

        public UserProfileModel GetUserProfileById(Guid userProfileId)
        {
            var user = this.DbContext.UserProfiles.FirstOrDefault(u => u.Id == userProfileId);
            return this.Mapper.GetMappedObject<DL.Entities.UserProfile, UserProfileModel>(user);
        }
    }
}
