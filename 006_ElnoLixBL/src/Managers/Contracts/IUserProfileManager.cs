/*
 * Declares user profile operations: lookups by email, id or internal id, users sharing a team,
 * active users and administrators per organization, and paged listing. It also covers creating a
 * profile, linking it to an organization, setting the parent user, super user and role, updates,
 * rights checks against a role list, reading a role or super user name, and deleting the profile
 * image.
 */
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using ElnoLix.CommonModels.Models;
using ElnoLix.DL;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IUserProfileManager
    {
        UserProfile GetUserProfileByEmail(string email);

        UserProfile GetUserProfileById(Guid userId);
        UserProfile GetUserByInternalId(Guid internalId);
        IEnumerable<UserProfile> GetAllUsersInSameTeams(Guid currentUserId);
        IQueryable<UserProfile> GetAllActiveUsersByOrganisation(int organisationId);

        /// <summary>
        /// When omitted, paging starts at page 1 with 10 items, and orderBy and filters are null.
        /// </summary>
        Paginator<UserProfileDetails> GetUserProfilesForOrganizationPaging(int organizationId, int page = 1, int numberOfItems = 10, string orderBy = null, bool IsAcsending = false, Dictionary<string, object> filters = null);

        void CreateUserProfile(UserProfile newUserProfile);
        void LinkUserToOrganisation(UserProfile newUserProfile, int organizationId);

        void SetParentUser(UserProfile user, Guid parentUserId);
        void SetSuperUser(UserProfile newUserProfile, Guid superUserId);
        void SetRole(UserProfile newUserProfile, UserRoles superUser);
        void UpdateUserProfile(UserProfile user);

        IQueryable<UserProfile> GetAdministratorUsers(int? organisationId);

        IQueryable<UserProfile> GetAllSuperAndAdminUsersPerOrganisation(int? organisationId);

        bool HasRights(string type, IList<string> roles);

        UserRoles GetRole(UserProfile user);

        string GetSuperUserName(UserProfile user);

        void DeleteProfileImage(UserProfile userProfile);
    }
}
