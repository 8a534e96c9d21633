/*
 * Manages teams and their links to users and postboxes through the inherited DbContext, logging
 * changes under the name "team-manager". Lookups filter the team and member sets, while create,
 * edit and delete act on single rows. Membership and postbox links are synchronised to a supplied
 * list: rows missing from the list are removed and saved first, the table is queried again, and
 * then absent rows are added and saved. A removed member whose default postbox is no longer
 * accessible has that default cleared, and the change is saved along with the removals.
 */
using ElnoLix.BL.Loggers;
using ElnoLix.DL.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElnoLix.BL.Managers
{
    public class TeamManager : BaseManager, Contracts.ITeamManager
    {
        private readonly NLogLogger logger;
        public TeamManager()
        {
            logger = new NLogLogger("team-manager");
        }

        /// <summary>
        /// The result is a deferred query, so it runs against the database each time it is
        /// enumerated.
        /// </summary>
        public IEnumerable<Team> GetOrganizationTeams(int organizationId)
        {
            return DbContext.Teams.Where(p => p.OrganizationId == organizationId);
        }

        public int CreateTeam(Team team)
        {
            DbContext.Teams.Add(team);
            DbContext.SaveChanges();
            logger.LogInfo($"Team was created. TeamId '{team.Id}', Team Name '{team.Name}'");

            // The Id is read only after SaveChanges, so any key generated by the database has been
            // written back to the entity.
            return team.Id;
        }

        public Team GetTeamById(int id)
        {
            return DbContext.Teams.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Brings the team's members into line with userIds, then applies the two permission flags
        /// to every member left. A missing team makes the call a no-op.
        /// </summary>
        public void AddDeleteTeamMembers(int teamId, IEnumerable<Guid> userIds, bool canViewItems, bool canRecallItems, Guid currentUserId)
        {
            var team = DbContext.Teams.FirstOrDefault(x => x.Id == teamId);
            if (team == null)
            {
                return;
            }

            // Duplicates are dropped so one user cannot be added twice in the add loop.
            userIds = userIds.Distinct();

            // Ids whose profile belongs to another organization are dropped. ToList fixes the
            // result, so these lookups are not repeated by the later Any calls.
            userIds = userIds.Select(x => DbContext.UserProfiles.Find(x))
                             .Where(x => x.OrganizationId == team.OrganizationId)
                             .Select(x => x.Id)
                             .ToList();

            var existingTeamMembers = DbContext.TeamMembers.Where(x => x.TeamId == teamId);

            foreach(var member in existingTeamMembers)
            {
                if (!userIds.Any(x => x == member.UserProfileId))
                {
                    // A removed member may lose access to their default postbox through this team,
                    // so it is checked once the membership row's removal is pending.
                    DbContext.TeamMembers.Remove(member);   
                    if (DbContext.UserProfiles.Find(member.UserProfileId).DefaultPostboxId != null)
                    {
                        RemoveDefaultPostBoxIfNotAccessible(member);
                    }

                    logger.LogInfo($"Team member removed. UserProfileId '{member.UserProfileId}' was removed by user with ID '{currentUserId}' from the team with ID '{teamId}'");

                }
            }

            // Saves the removals and any cleared default postboxes before the add phase queries
            // the table again.
            DbContext.SaveChanges();

            // Re-queried after saving so the Any checks see only surviving rows. Each Any runs as
            // its own query.
            existingTeamMembers = DbContext.TeamMembers.Where(x => x.TeamId == teamId);

            foreach (var userId in userIds)
            {
                if (!existingTeamMembers.Any(x => x.UserProfileId == userId))
                {
                    DbContext.TeamMembers.Add(
                        new TeamMember
                        {
                            TeamId = teamId,
                            UserProfileId = userId,
                            Permission = new TeamMemberPermission
                            {
                                ViewItems = canViewItems,
                                RecallItems = canRecallItems
                            },
                            CreatedDate = DateTime.UtcNow
                        }
                    );
                    logger.LogInfo($"Team member added. UserProfileId: {userId} was added by {currentUserId} to the team with ID {teamId}");
                }
            }

            DbContext.SaveChanges();

            existingTeamMembers = DbContext.TeamMembers.Where(x => x.TeamId == teamId);

            // Flags are overwritten for all members, not only new ones. With members A and B and
            // userIds [B, C, C], A is removed, C is added, and both B and C receive canViewItems
            // and canRecallItems.
            foreach(var member in existingTeamMembers)
            {
                member.Permission.ViewItems = canViewItems;
                member.Permission.RecallItems = canRecallItems;
            }

            DbContext.SaveChanges();
        }

        public void EditTeam(Team teamModel)
        {
            // Only Name is copied from the model, and an unknown id is silently ignored.
            var team = DbContext.Teams.FirstOrDefault(x => x.Id == teamModel.Id);

            if (team != null)
            {
                team.Name = teamModel.Name;
                DbContext.SaveChanges();
            }
        }

        public void DeleteTeam(int teamId, Guid removedByUserId)
        {
            // Any exception here is logged and not rethrown, so callers get no failure signal.
            try
            {
                var team = DbContext.Teams.Find(teamId);
                var user = DbContext.UserProfiles.Find(removedByUserId);

                // A team can be deleted only by a user from the same organization.
                if (team.OrganizationId != user.OrganizationId)
                {
                    logger.LogInfo($"Team cannot be deleted. User and team are not on the same organisation. TeamId '{team.Id}', Team Name '{team.Name}' removed by '{removedByUserId}'");
                    return;
                }

                DbContext.Teams.Remove(team);

                DbContext.SaveChanges();
                logger.LogInfo($"Team was deleted. TeamId '{team.Id}', Team Name '{team.Name}' removed by '{removedByUserId}'");
            }
            catch(Exception ex)
            {
                logger.LogError($"Error deleting team {ex}");
            }
        }

        public IEnumerable<TeamMember> GetTeamMembersByTeam(int teamId)
        {
            return DbContext.TeamMembers.Where(x => x.TeamId == teamId);
        }

        public void SavePostboxTeams(Guid postboxId, IEnumerable<int> teamIds)
        {
            // A null list is treated as empty, so every existing link for the postbox is removed.
            if (teamIds == null)
            {
                teamIds = new List<int>();
            }
            else
            {
                teamIds = teamIds.Distinct();
            }

            var postbox = DbContext.PostBoxes.FirstOrDefault(x => x.Id == postboxId);

            if (postbox == null)
            {
                return;
            }

            var existingPostboxTeams = DbContext.PostBoxTeams.Where(x => x.PostBoxId == postboxId);

            foreach (var postboxTeam in existingPostboxTeams)
            {
                if (!teamIds.Any(x => x == postboxTeam.TeamId))
                {
                    DbContext.PostBoxTeams.Remove(postboxTeam);
                }
            }

            // Removals are saved before re-querying, so the add loop compares against the
            // remaining links.
            DbContext.SaveChanges();

            existingPostboxTeams = DbContext.PostBoxTeams.Where(x => x.PostBoxId == postboxId);

            foreach (var teamId in teamIds)
            {
                if (!existingPostboxTeams.Any(x => x.TeamId == teamId))
                {
                    DbContext.PostBoxTeams.Add(
                        new PostBoxTeam
                        {
                            TeamId = teamId,
                            PostBoxId = postboxId,
                            CreatedDate = DateTime.UtcNow
                        }
                    );
                }
            }

            DbContext.SaveChanges();
        }

        /// <summary>
        /// Does not save. The changes it makes are persisted by the caller's next SaveChanges.
        /// </summary>
        private void RemoveDefaultPostBoxIfNotAccessible(TeamMember member)
        {
            var defaultPostboxId = DbContext.UserProfiles.Find(member.UserProfileId).DefaultPostboxId;
            var postBox = DbContext.PostBoxes.FirstOrDefault(p => p.Id == defaultPostboxId);
            if (!postBox.IsAccessibleByUser(member.UserProfileId))
            {
                var userProfile = DbContext.UserProfiles.FirstOrDefault(p => p.Id == member.UserProfileId);
                if (userProfile != null)
                {
                    // Both the key and the navigation property are cleared, so neither one
                    // restores the old default when the entity is saved.
                    userProfile.DefaultPostboxId = null;
                    userProfile.DefaultPostbox = null;
                    DbContext.Entry(userProfile).State = System.Data.Entity.EntityState.Modified;
                }
            }
        }
    }
}
