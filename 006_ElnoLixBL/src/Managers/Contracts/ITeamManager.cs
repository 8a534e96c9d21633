/*
 * Declares team operations: listing an organization's teams, lookup, creation returning an int,
 * editing, deletion by a user, linking teams to a postbox, listing members, and adding or removing
 * members with view and recall flags.
 */
using ElnoLix.DL.Entities;
using System;
using System.Collections.Generic;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface ITeamManager
    {
        IEnumerable<Team> GetOrganizationTeams(int organizationId);
        Team GetTeamById(int id);
        void SavePostboxTeams(Guid postboxId, IEnumerable<int> teamIds);
        int CreateTeam(Team team);
        void AddDeleteTeamMembers(int teamId, IEnumerable<Guid> userIds, bool canViewItems, bool canRecallItems, Guid currentUserId);
        void DeleteTeam(int teamId, Guid removedByUserId);
        void EditTeam(Team teamModel);
        IEnumerable<TeamMember> GetTeamMembersByTeam(int teamId);
    }
}
