using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.BL.Model;
using ElnoLix.CommonModels.Models;
using ElnoLix.DL;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ElnoLix.BL.Managers
{
    /// <summary>
    /// The class for managing the <see cref="UserProfile"/> including CRUD operations.
    /// </summary>
    public class UserProfileManager : BaseManager, IUserProfileManager
    {
        private NLogLogger _logger;

        public UserProfileManager()
        {
            _logger = new NLogLogger("UserProfileManager");
        }

        /// <summary>
        /// Gets the user profile.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <returns></returns>
        public UserProfile GetUserProfileById(Guid userId)
        {
            var user = DbContext.UserProfiles.FirstOrDefault(u => u.Id == userId);
            return user;
        }

        /// <summary>
        /// Gets user profile by email address.
        /// </summary>
        /// <param name="email">Email address</param>
        /// <returns></returns>
        public UserProfile GetUserProfileByEmail(string email)
        {
            var user = DbContext.UserProfiles.FirstOrDefault(u => u.Email == email);
            return user;
        }

        /// <summary>
        /// Creates user profile.
        /// </summary>
        /// <param name="user">The user.</param>
        public void CreateUserProfile(UserProfile user)
        {
            DbContext.UserProfiles.Add(user);
            DbContext.SaveChanges();
        }

        /// <summary>
        /// Updates user profile.
        /// </summary>
        /// <param name="user">The user.</param>
        public void UpdateUserProfile(UserProfile user)
        {
            // Marking the entry Modified attaches a detached entity and writes every mapped
            // column, not only the ones that changed.
            DbContext.Entry(user).State = System.Data.Entity.EntityState.Modified;
            DbContext.SaveChanges();
        }

        /// <summary>
        /// Creates user and an organisation based on it.
        /// </summary>
        /// <param name="user">User profile.</param>
        /// <param name="organisation">Organisation details.</param>
        /// <returns>Created user</returns>
        public UserProfile CreateUserProfile(UserProfile user, Organization organisation)
        {
            DbContext.Organizations.Add(organisation);
            // Both entities are inserted by the single SaveChanges below, which runs them in one
            // transaction, so either both rows are stored or neither is.
            var createdUser = DbContext.UserProfiles.Add(user);
            DbContext.SaveChanges();

            return createdUser;
        }

        /// <summary>
        /// Links user with a concrete organisation.
        /// </summary>
        /// <param name="userProfile">User profile.</param>
        /// <param name="organisationId">Organisation id.</param>
        public void LinkUserToOrganisation(UserProfile userProfile, int organisationId)
        {
            var organisationExists = DbContext.Organizations.Any(o => o.Id == organisationId);
            if (!organisationExists)
            {
                throw new Exception("Wrong organisation");
            }
            // Only the foreign key is set, and nothing is saved here. The existence check costs
            // one query, and any id that fails it throws.
            userProfile.OrganizationId = organisationId;
        }

        /// <summary>
        /// Links user with a concrete organisation.
        /// </summary>
        /// <param name="userProfile">User profile.</param>
        /// <param name="organisation">Organisation.</param>
        public void LinkUserToOrganisation(UserProfile userProfile, Organization organisation)
        {
            if (organisation is null)
            {
                throw new Exception("Invalid organisation");
            }

            // Assigns the navigation property without saving. The organisation is written when the
            // caller next saves the context.
            userProfile.Organization = organisation;
        }

        /// <summary>
        /// Sets the user role.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="role">The role.</param>
        public void SetRole(UserProfile user, UserRoles role)
        {
            // Stores the enum's integer value. GetRole casts it back without checking that the
            // value is defined.
            user.AspRoleId = (int)role;
        }

        /// <summary>
        /// Gets user's role.
        /// </summary>
        /// <param name="user">User profile</param>
        /// <returns></returns>
        public UserRoles GetRole(UserProfile user)
        {
            return (UserRoles)user.AspRoleId;
        }

        /// <summary>
        /// Sets the parent user of the current user
        /// </summary>
        /// <param name="user">The user to be updated</param>
        /// <param name="parentUserId">The parent user's id</param>
        public void SetParentUser(UserProfile user, Guid parentUserId)
        {
            // The parent is looked up before the null checks. A missing user or a missing parent
            // both raise the same exception.
            var parentUser = GetUserProfileById(parentUserId);
            if (user is null || parentUser is null)
            {
                throw new Exception("Invalid user or parent user");
            }

            user.ParentProfileId = parentUserId;
        }

        /// <summary>
        /// Sets the super user of the specific user.
        /// </summary>
        /// <param name="user">User profile.</param>
        /// <param name="superUserId">The super user id.</param>
        public void SetSuperUser(UserProfile user, Guid superUserId)
        {
            // The super user must already exist; otherwise nothing is set and an exception is
            // thrown.
            var superUser = GetUserProfileById(superUserId);

            if (user is null || superUser is null)
            {
                throw new Exception("Invalid user or super user");
            }

            user.SuperUserId = superUserId;
        }

        /// <summary>
        /// Gets all non-deleted users supervised by the user with the specific id.
        /// </summary>
        /// <param name="userId">The user's id.</param>
        /// <returns></returns>
        public IQueryable<UserProfile> GetAllLinkedUsers(Guid? userId)
        {
            // The query is deferred, so the status filter is applied whenever the caller
            // enumerates it.
            var result = DbContext.UserProfiles.Where(u => u.SuperUserId == userId && u.UserStatusId != (int)UserStatusTypes.Deleted);
            return result;
        }

        /// <summary>
        /// Get all users for a given organisation id
        /// </summary>
        /// <param name="organisationId">The organisation's id</param>
        /// <returns></returns>
        public IQueryable<UserProfile> GetAllActiveUsersByOrganisation(int organisationId)
        {
            var result = DbContext.UserProfiles.Where(u => u.OrganizationId == organisationId && u.UserStatusId == (int)UserStatusTypes.Active);
            return result;
        }

        /// <summary>
        /// Get user's super User name if exists
        /// </summary>
        /// <param name="user">user</param>
        /// <returns></returns>
        public string GetSuperUserName(UserProfile user)
        {
            var superUser = DbContext.UserProfiles.FirstOrDefault(u => u.Id == user.SuperUserId);
            if (superUser is null)
            {
                return null;
            }

            // Joins the names with one space, for example "Ann" and "Lee" give "Ann Lee".
            return superUser.FirstName + " " + superUser.LastName;
        }

        /// <summary>
        /// Gets all administrator users.
        /// </summary>
        /// <param name="organisationId">The identifier of tenant/organisation.</param>
        /// <returns>Queryable result.</returns>
        public IQueryable<UserProfile> GetAdministratorUsers(int? organisationId)
        {
            var result = DbContext.UserProfiles.Where(u => u.UserStatusId != (int)UserStatusTypes.Deleted && u.AspRoleId == (int)UserRoles.Administrator && u.OrganizationId == organisationId);
            return result;
        }

        /// <summary>
        /// Gets all SuperUsers and admins per organisation.
        /// </summary>
        /// <param name="organisationId">The identifier of organisation.</param>
        /// <returns>Queryable result.</returns>
        public IQueryable<UserProfile> GetAllSuperAndAdminUsersPerOrganisation(int? organisationId)
        {
            var result = DbContext.UserProfiles.Where(u => u.UserStatusId != (int)UserStatusTypes.Deleted && (u.AspRoleId == (int)UserRoles.SuperUser || u.AspRoleId == (int)UserRoles.Administrator) && u.OrganizationId == organisationId);
            return result;
        }

        /// <summary>
        /// Gets the user by internal identifier.
        /// </summary>
        /// <param name="internalId">The internal identifier.</param>
        /// <returns>User or null.</returns>
        public UserProfile GetUserByInternalId(System.Guid internalId)
        {
            // Guid.Empty returns null without running a query, the same result as an id that is
            // not found.
            if (internalId == System.Guid.Empty)
            {
                return null;
            }

            return DbContext.UserProfiles.FirstOrDefault(x => x.InternalId == internalId);
        }

        /// <summary>
        /// Gets all users.
        /// Users must be not deleted.
        /// </summary>
        /// <returns>Queryable set of users.</returns>
        public IQueryable<UserProfile> GetAllUsers()
        {
            var result = DbContext.UserProfiles.Where(u => u.UserStatusId != (int)UserStatusTypes.Deleted);
            return result;
        }

        /// <summary>
        /// Gets the users visible to the given user according to the user's role.
        /// </summary>
        /// <param name="user">User</param>
        /// <returns></returns>
        public IQueryable<UserProfile> GetAllUsersByUser(UserProfile user)
        {
            // Visibility depends on the role: super users see their own subtree and organisation,
            // administrators see their organisation, and auditors and representatives see every
            // non-deleted user.
            if (user.AspRoleId == (int)UserRoles.SuperUser)
            {
                return GetAllUsersBySuperUser(user.Id, user.OrganizationId);
            }
            else if (user.AspRoleId == (int)UserRoles.Administrator)
            {
                return GetAllUsersByAdministrator(user.OrganizationId);
            }
            else if (user.AspRoleId == (int)UserRoles.Auditor || user.AspRoleId == (int)UserRoles.Representative)
            {
                return GetAllUsers();
            }

            // Any other role gets an empty queryable instead of null, so callers can still compose
            // and enumerate it.
            return Enumerable.Empty<UserProfile>().AsQueryable();
        }

        /// <summary>
        /// Gets the path of user's profile image which is uploaded by that user.
        /// </summary>
        /// <param name="userProfile">The user.</param>
        /// <returns>The relative path</returns>
        public string GetProfileImage(UserProfile userProfile)
        {
            var pictureGuid = userProfile.PictureId;
            if (!pictureGuid.HasValue)
            {
                // A profile without a picture id yields an empty string, never null.
                return string.Empty;
            }

            try
            {
                var uploadDir = FileHelper.GetUploadFolder(userProfile.Email, "~/ProfileImages");
                var relativeProfileImage = FileHelper.GetRelativeFilePath(pictureGuid.ToString(), uploadDir, "~/ProfileImages");
                if (string.IsNullOrEmpty(relativeProfileImage))
                {
                    return string.Empty;
                }
                return relativeProfileImage;
            }
            catch (Exception ex)
            {
                // Any failure in resolving the path is logged and treated like a profile with no
                // picture.
                _logger.LogError(ex.Message, ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Uploads user's image to server which is going to use as user's image.
        /// </summary>
        /// <param name="profileImage">The profile image.</param>
        public string UploadProfileImage(HttpPostedFileBase profileImage, UserProfile userProfile)
        {
            Guid pictureGuid = Guid.NewGuid();

            var uploadFolder = FileHelper.GetUploadFolder(userProfile.Email, "~/ProfileImages");
            // The old file is removed while PictureId still holds the previous id. Once it is
            // overwritten below, that file can no longer be located.
            FileHelper.DeleteOldFile(uploadFolder.ToString(), userProfile.PictureId.ToString());

            string fileName = FileHelper.GetUniqueFileName(pictureGuid.ToString(), profileImage.FileName);
            // The returned value is the full physical path on disk, not the relative path that
            // GetProfileImage produces.
            string filePhysicalPath = System.IO.Path.Combine(uploadFolder.FullName, fileName);
            profileImage.SaveAs(filePhysicalPath);

            // PictureId is changed only after SaveAs returns, so a failed save leaves the profile
            // pointing at its old id. Nothing is persisted here, so the caller must save the
            // profile.
            userProfile.PictureId = pictureGuid;

            return filePhysicalPath;
        }

        /// <summary>
        /// Deletes the profile image.
        /// </summary>
        /// <param name="userProfile">The user.</param>
        public void DeleteProfileImage(UserProfile userProfile)
        {
            var uploadFolder = FileHelper.GetUploadFolder(userProfile.Email, "~/ProfileImages");
            FileHelper.DeleteOldFile(uploadFolder.ToString(), userProfile.PictureId.ToString());

            // The profile is only changed in memory. The caller has to save it for the cleared id
            // to reach the database.
            userProfile.PictureId = null;
        }

        public IList<MenuItemModel> GetMenuItems(string group, IList<string> roles)
        {
            // SelectMany flattens the items of every site menu entry that matches the group and
            // any of the roles. Sorting by Order happens before mapping, so the models keep that
            // order.
            var menuItems = DbContext.SiteMenuItems.Where(i => i.Group == group && roles.Contains(i.Role)).SelectMany(i => i.MenuItems).OrderBy(i => i.Order).ToList();
            // Distinct compares MenuItemModel instances with their Equals, so an item reached
            // through two roles is merged only if that equality matches them.
            var models = menuItems.Select(i => Mapper.GetMappedObject<MenuItem, MenuItemModel>(i)).Distinct().ToList();

            return models;
        }

        /// <summary>
        /// Checks if a user with the specified roles has rights to view a certain page.
        /// </summary>
        /// <param name="roles"></param>
        /// <param name="page">View to check permissions for</param>
        /// <returns></returns>
        public bool CheckRights(IList<string> roles, string page)
        {
            // Returns true for every input. Neither roles nor page is read.
            return true;
        }

        public string GetOrganizationAccountNumber(int organizationId)
        {
            // Find returns an already tracked organisation without querying, and returns null when
            // no row has that id.
            var organization = DbContext.Organizations.Find(organizationId);
            return organization.AccountNumber;
        }

        /// <summary>
        /// Returns true if the user has rights to perform certain actions
        /// </summary>
        /// <param name="type">Document type</param>
        /// <param name="roles">User roles</param>
        /// <returns></returns>
        public bool HasRights(string type, IList<string> roles)
        {
            var actions = DbContext.TypePermissions.Where(t => t.Type == type).Select(t => t.Role).ToList();
            // True when at least one of the given roles is listed for the type. No permission rows
            // for the type, or an empty role list, gives false. Intersect uses default string
            // equality, so the match is case-sensitive.
            return roles.Intersect(actions).Any();
        }

        public void MarkHasAgreedOnBusinessPurposesOnly(UserProfile userProfile)
        {
            userProfile.HasAgreedOnBusinessPurposesOnly = true;
            userProfile.HasAgreedOnBusinessPurposesOnlyDate = DateTime.UtcNow;
            // The flag and its UTC timestamp are set together, so a stored agreement always has a
            // date.
            DbContext.Entry(userProfile).State = System.Data.Entity.EntityState.Modified;
            DbContext.SaveChanges();
        }

        public void DisableSplitInfoModal(UserProfile userProfile)
        {
            userProfile.HideSplitInfoModal = true;
            DbContext.Entry(userProfile).State = System.Data.Entity.EntityState.Modified;
            DbContext.SaveChanges();
        }

        public bool IsConsumerEmailDomain(string email)
        {
            // This is a suffix match: any stored domain name that the address ends with counts as
            // a consumer domain.
            return DbContext.ConsumerEmailDomains.Any(x => email.EndsWith(x.DomainName));
        }

        private IQueryable<UserProfile> GetAllUsersBySuperUser(Guid? userId, int organizationId)
        {
            // Returns the super user's own profile, plus every non-deleted profile that is not
            // itself a super user and is either supervised by this user or in the same
            // organisation. Other super users of the organisation are never included.
            var result = DbContext.UserProfiles.Where(u => (u.Id == userId || ((u.SuperUserId == userId || u.OrganizationId == organizationId) && u.AspRoleId != (int)UserRoles.SuperUser)) && u.UserStatusId != (int)UserStatusTypes.Deleted);
            return result;
        }

        /// <summary>
        /// Returns a list of all members of all teams that the given user is part of.
        /// </summary>
        /// <param name="currentUserId">The id of the user whose teams to look up.</param>
        public IEnumerable<UserProfile> GetAllUsersInSameTeams(Guid currentUserId)
        {
            var list = new List<UserProfile>();

            var initialQuery = DbContext.TeamMembers.Where(x => x.UserProfileId == currentUserId).Select(x => x.TeamId);
            foreach (var teamId in initialQuery)
            {
                // Runs one query per team the user belongs to. A colleague who shares several
                // teams is added once for each shared team, and the current user is always
                // excluded.
                var intermediateQuery = DbContext.TeamMembers.Where(x => x.TeamId == teamId && x.UserProfileId != currentUserId).Select(x => x.UserProfile);
                list.AddRange(intermediateQuery);
            }

            return list;
        }

        /// <summary>
        /// Gets all users by administrator.
        /// </summary>
        /// <param name="organisationId">The identifier of organisation.</param>
        /// <returns>List of users.</returns>
        private IQueryable<UserProfile> GetAllUsersByAdministrator(int? organisationId)
        {
            var result = DbContext.UserProfiles.Where(u => u.OrganizationId == organisationId && u.UserStatusId != (int)UserStatusTypes.Deleted);
            return result;
        }

        public void MigrateUserToDotNetCore(string email)
        {
            // Fills the normalized columns with upper-case copies of Email and UserName and stamps
            // a fresh ConcurrencyStamp. The values go in as command parameters. An address with no
            // matching row changes nothing.
            DbContext.Database.ExecuteSqlCommand(@"update AspNetUsers
                set NormalizedEmail = UPPER(Email),
                NormalizedUserName = UPPER(UserName),
                ConcurrencyStamp = {0}
                where Email = {1}", Guid.NewGuid().ToString(), email);
        }

        /// <summary>
        /// Gets the user profiles for organisation.
        /// </summary>
        /// <param name="organizationId">The organization identifier.</param>
        /// <param name="page">The page.</param>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="isAcsending">if set to <c>true</c> [is acsending].</param>
        /// <param name="filters">The filters.</param>
        /// <returns></returns>
        public Paginator<UserProfileDetails> GetUserProfilesForOrganizationPaging(int organizationId, int page = 1, int numberOfItems = 10, string orderBy = null, bool isAcsending = false, Dictionary<string, object> filters = null)
        {
            // Descending is the default and is used whenever isAcsending is false.
            OrderDirection orderDirection = OrderDirection.Descending;
            if (isAcsending)
            {
                orderDirection = OrderDirection.Ascending;
            }

            // Includes users of every status, including deleted ones, and reports IsActive as a
            // flag instead of filtering. Unset permission flags are mapped to false.
            var query = DbContext.UserProfiles.Where(userProfile => userProfile.OrganizationId == organizationId).Select(userProfile => new UserProfileDetails
            {
                Id = userProfile.Id,
                Email = userProfile.Email,
                FirstName = userProfile.FirstName,
                LastName = userProfile.LastName,
                RecentActivity = userProfile.LastLoginDate,
                IsActive = userProfile.UserStatusId == (int)UserStatusTypes.Active,
                Role = userProfile.AspRoleId,
                CreatedDate = userProfile.CreatedDate,
                Permission = new UserPermissionModel
                {
                    Mono = userProfile.Permission.Mono ?? false,
                    Colour = userProfile.Permission.Colour ?? false,
                    FirstClass = userProfile.Permission.FirstClass ?? false,
                    SecondClass = userProfile.Permission.SecondClass ?? false,
                    InternationalPost = userProfile.Permission.InternationalPost ?? false,
                    InboundPost = userProfile.Permission.InboundPost ?? false,
                    FastTracking = userProfile.Permission.FastTracking ?? false
                }
            });

            // The query is handed over unexecuted, and paging, ordering and filtering are applied
            // by Paginator.
            return new Paginator<UserProfileDetails>(this.DbContext, page, numberOfItems, orderBy, orderDirection, filters, null, query);
        }
    }
}
