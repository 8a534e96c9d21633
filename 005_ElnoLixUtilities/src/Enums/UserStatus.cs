using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// User statuses under the name the profile manager uses; the numbers are those of
    /// <see cref="UserStatusTypes"/>.
    /// </summary>
    public enum UserStatus
    {
        Active = UserStatusTypes.Active,
        Deleted = UserStatusTypes.Deleted
    }

    /// <summary>
    /// Role ids (AspRoleId) under the name the reports use.
    /// </summary>
    public enum Roles
    {
        SuperAdmin = UserRoles.SystemAdministrator
    }

    /// <summary>
    /// Batching state of a post item (BatchStatusId) under the name the reports use.
    /// </summary>
    public enum BatchStatuses
    {
        Complete = PostItemBatchStatusTypes.Batched
    }
}
