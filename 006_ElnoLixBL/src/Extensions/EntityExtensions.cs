using System;
using System.Linq;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL
{
    /// <summary>
    /// Who may see or act on items and postboxes: the poster, the organisation's administrator,
    /// the poster's super user, and members of the item's team postbox with the matching right.
    /// Kept in ElnoLix.BL so that every manager finds these extensions.
    /// </summary>
    public static class EntityExtensions
    {
        public static bool CanBeViewedByUser(PostItemBase item, UserProfile user)
        {
            var batch = item?.PostItemPostBatch;
            return batch != null && (IsPosterOrManager(batch, user) || HasTeamRight(batch.PostBox, user.Id, p => p.ViewItems));
        }

        public static bool CanBeRecalledByUser(this PostItem item, UserProfile user)
        {
            var batch = item.PostBatch;
            return batch != null && (IsPosterOrManager(batch, user) || HasTeamRight(batch.PostBox, user.Id, p => p.RecallItems));
        }

        /// <summary>
        /// A personal postbox is its owner's; a team postbox is open to every member of its teams.
        /// </summary>
        public static bool IsAccessibleByUser(this PostBox postBox, Guid userProfileId)
        {
            if (postBox == null || postBox.IsDeleted)
            {
                return false;
            }
            return postBox.IsTeamBox
                ? postBox.Teams.Any(t => t.Team.TeamMembers.Any(m => m.UserProfileId == userProfileId))
                : postBox.UserProfileId == userProfileId;
        }

        private static bool IsPosterOrManager(PostBatchBase batch, UserProfile user)
        {
            return batch.PostedByUserProfileId == user.Id
                   || (user.AspRoleId == (int)UserRoles.Administrator && batch.UserProfile?.OrganizationId == user.OrganizationId)
                   || (user.AspRoleId == (int)UserRoles.SuperUser && batch.UserProfile?.SuperUserId == user.Id);
        }

        private static bool HasTeamRight(PostBox postBox, Guid userId, Func<TeamMemberPermission, bool> right)
        {
            return postBox != null && postBox.IsTeamBox && postBox.Teams.Any(t => t.Team.TeamMembers.Any(m => m.UserProfileId == userId && m.Permission != null && right(m.Permission)));
        }
    }
}
