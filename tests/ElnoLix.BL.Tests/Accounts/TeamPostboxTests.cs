/*
 * Drives TeamManager and PostBoxManager over an organisation acme with users ann and bob, all
 * created afresh for each test. Checks read back through Read or through newly created managers.
 * The team tests replace a team's members and permission flags, rename and delete teams, and link
 * postboxes to teams. The postbox tests cover pruning fields by split type, team postboxes visible
 * to members, updates and handover, deletion with logging, default postboxes and the system admin
 * search.
 */
using System;
using System.Linq;
using ElnoLix.BL.Managers;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using Xunit;
using static ElnoLix.BL.Tests.Accounts.AccountTests;

namespace ElnoLix.BL.Tests.Accounts
{
    /// <summary>Teams, their members and postboxes; personal and team postboxes.</summary>
    public class TeamPostboxTests : BlTest
    {
        private readonly Organization acme;
        private readonly UserProfile ann, bob;

        public TeamPostboxTests()
        {
            acme = AddOrganisation();
            ann = AddUser(acme, "ann@acme.test");
            bob = AddUser(acme, "bob@acme.test");
        }

        /// <summary>
        /// Members are ordered by e-mail, so ann comes before bob, and each tuple holds the user id
        /// with the ViewItems and RecallItems flags. ToList runs the query before the tuples are
        /// built, so the tuple construction stays out of the LINQ to Entities query.
        /// </summary>
        private static (Guid, bool, bool)[] Members(int teamId) =>
            Read(db => db.TeamMembers.Where(m => m.TeamId == teamId).OrderBy(m => m.UserProfile.Email).ToList()
                .Select(m => (m.UserProfileId, m.Permission.ViewItems, m.Permission.RecallItems)).ToArray());

        [Fact]
        public void ATeamsMembershipIsReplacedWithinItsOrganisation()
        {
            var eve = AddUser(AddOrganisation("AC2"), "eve@other.test");
            var manager = new TeamManager();
            var teamId = manager.CreateTeam(new Team { Name = "Post room", OrganizationId = acme.Id });

            // The list includes eve from another organisation and ann twice. Only ann and bob are
            // kept, once each, with ViewItems true and RecallItems false.
            manager.AddDeleteTeamMembers(teamId, new[] { ann.Id, bob.Id, eve.Id, ann.Id }, true, false, ann.Id);
            Assert.Equal(new[] { (ann.Id, true, false), (bob.Id, true, false) }, Members(teamId));

            // Passing only bob replaces the whole membership: ann is removed and bob's flags
            // become false and true.
            new TeamManager().AddDeleteTeamMembers(teamId, new[] { bob.Id }, false, true, ann.Id);
            Assert.Equal(new[] { (bob.Id, false, true) }, Members(teamId));

            // EditTeam gets only Id and Name, yet the team still lists under acme, so the
            // organisation is kept.
            new TeamManager().EditTeam(new Team { Id = teamId, Name = "Mail room" });
            Assert.Equal("Mail room", new TeamManager().GetOrganizationTeams(acme.Id).Single().Name);
        }

        [Fact]
        public void AMemberRemovedFromATeamLosesOnlyADefaultPostboxTheyNoLongerReach()
        {
            var cat = AddUser(acme, "cat@acme.test");
            var shared = AddPostbox(ann, "Shared", p => p.IsTeamBox = true);
            var personal = AddPostbox(ann, "Mine");
            var manager = new TeamManager();
            var postRoom = manager.CreateTeam(new Team { Name = "Post room", OrganizationId = acme.Id });
            var legal = manager.CreateTeam(new Team { Name = "Legal", OrganizationId = acme.Id });
            manager.AddDeleteTeamMembers(postRoom, new[] { bob.Id }, true, false, ann.Id);
            // Members of Legal at this point are ann, bob and cat, while Post room holds only bob.
            // Shared is linked to both teams.
            manager.AddDeleteTeamMembers(legal, new[] { ann.Id, bob.Id, cat.Id }, true, false, ann.Id);
            manager.SavePostboxTeams(shared.Id, new[] { postRoom, legal });
            var postboxes = new PostBoxManager();
            postboxes.SetUserDefaultPostbox(ann.Id, personal.Id);
            postboxes.SetUserDefaultPostbox(bob.Id, shared.Id);
            postboxes.SetUserDefaultPostbox(cat.Id, shared.Id);

            // Emptying Legal leaves ann's personal default untouched. bob keeps Shared because
            // Post room still reaches it. cat reached Shared only through Legal, so her default is
            // cleared.
            new TeamManager().AddDeleteTeamMembers(legal, new Guid[0], true, false, ann.Id);

            Assert.Empty(Members(legal));
            Assert.Equal(new Guid?[] { personal.Id, shared.Id, null }, Read(db => new[] { ann, bob, cat }.Select(u => db.UserProfiles.Find(u.Id).DefaultPostboxId).ToArray()));
        }

        [Fact]
        public void ATeamIsDeletedOnlyByAUserOfItsOrganisation()
        {
            var eve = AddUser(AddOrganisation("AC2"), "eve@other.test");
            var teamId = new TeamManager().CreateTeam(new Team { Name = "Post room", OrganizationId = acme.Id });

            // eve belongs to another organisation, so the call does nothing, raises no exception
            // and the team remains.
            new TeamManager().DeleteTeam(teamId, eve.Id);
            Assert.NotNull(new TeamManager().GetTeamById(teamId));

            new TeamManager().DeleteTeam(teamId, ann.Id);
            Assert.Null(new TeamManager().GetTeamById(teamId));
        }

        [Fact]
        public void APostboxsTeamsAreReplaced()
        {
            var postbox = AddPostbox(ann, "Shared", p => p.IsTeamBox = true);
            var first = Save(new Team { Name = "A", OrganizationId = acme.Id }).Id;
            var second = Save(new Team { Name = "B", OrganizationId = acme.Id }).Id;
            var manager = new TeamManager();

            // The duplicate second team is stored once.
            manager.SavePostboxTeams(postbox.Id, new[] { first, second, second });
            Assert.Equal(new[] { first, second }, Read(db => db.PostBoxTeams.Select(t => t.TeamId).OrderBy(t => t).ToArray()));
            manager.SavePostboxTeams(postbox.Id, new[] { second });
            Assert.Equal(new[] { second }, Read(db => db.PostBoxTeams.Select(t => t.TeamId).ToArray()));
            // Passing null removes every link of the postbox.
            manager.SavePostboxTeams(postbox.Id, null);
            Assert.Empty(Read(db => db.PostBoxTeams.ToList()));
        }

        [Fact]
        public void APostboxKeepsOnlyTheFieldsOfItsSplitTypeAndIsSeenByItsTeams()
        {
            var manager = new PostBoxManager();
            // NoSplit drops Page, Keyword and X even though they were given.
            var id = manager.Save(ann.Id, new PostBox { Name = "Letters", splitType = SplitTypes.NoSplit, Page = 3, Keyword = "Dear", X = 1 });
            // Lookup by name ignores case, so "LETTERS" finds "Letters".
            var stored = new PostBoxManager().GetActivePostbox(ann.Id, "LETTERS");
            Assert.Equal((id, (int?)null, (string)null, (float?)null), (stored.Id, stored.Page, stored.Keyword, stored.X));

            var shared = AddPostbox(ann, "Shared", p => p.IsTeamBox = true);
            var team = Save(new Team { Name = "T", OrganizationId = acme.Id, TeamMembers = new[] { new TeamMember { UserProfileId = bob.Id, CreatedDate = DateTime.UtcNow, Permission = new TeamMemberPermission() } } });
            Save(new PostBoxTeam { PostBoxId = shared.Id, TeamId = team.Id, CreatedDate = DateTime.UtcNow });

            // bob reaches Shared only through his team. ann, as owner, sees both her postboxes.
            Assert.Equal(new[] { "Shared" }, new PostBoxManager().GetActivePostboxes(bob.Id).Select(p => p.Name));
            Assert.Equal(new[] { "Letters", "Shared" }, new PostBoxManager().GetActivePostboxes(ann.Id).Select(p => p.Name).OrderBy(n => n));
            // Only the organisation's IsTeamBox postboxes are listed.
            Assert.Equal(new[] { "Shared" }, new PostBoxManager().GetTeamPostBoxesByOrganizationId(acme.Id).Select(p => p.Name));
        }

        [Fact]
        public void AnUpdateKeepsTheBarcodeZoneOnlyForDynamicBarcodesAndCanHandThePostboxOver()
        {
            var postbox = AddPostbox(ann);
            // DynamicBarcode keeps Keyword and X but drops Page.
            new PostBoxManager().Update(new PostBox { Id = postbox.Id, Name = "Barcoded", splitType = SplitTypes.DynamicBarcode, Keyword = "INV", X = 10, Page = 2 });
            var stored = new PostBoxManager().GetPostBoxById(postbox.Id);
            Assert.Equal(("INV", (float?)10, (int?)null), (stored.Keyword, stored.X, stored.Page));

            // Switching to Page split keeps Page and drops Keyword, and the extra bob.Id makes bob
            // the owner.
            new PostBoxManager().Update(new PostBox { Id = postbox.Id, Name = "Paged", splitType = SplitTypes.Page, Keyword = "INV", Page = 2 }, bob.Id);
            stored = new PostBoxManager().GetPostBoxById(postbox.Id);
            Assert.Equal(((string)null, (int?)2, (Guid?)bob.Id), (stored.Keyword, stored.Page, stored.UserProfileId));
        }

        [Fact]
        public void ADeletedPostboxIsHiddenAndItsChangesAreLogged()
        {
            var postbox = AddPostbox(ann);
            var manager = new PostBoxManager();

            // Delete returns the owner's e-mail, and returns an empty string for an unknown id.
            Assert.Equal("ann@acme.test", manager.Delete(postbox.Id));
            // The log row comes from this call. Single would fail if Delete also wrote one.
            manager.LogUpdate(ann.Id, postbox.Id, ActionTypes.Delete);

            Assert.Empty(new PostBoxManager().GetActivePostboxes(ann.Id));
            Assert.Equal(ActionTypes.Delete, Read(db => db.PostboxUpdateLogs.Single().ActionType));
            Assert.Equal(string.Empty, manager.Delete(Guid.NewGuid()));
        }

        [Fact]
        public void AUsersDefaultPostboxIsSetReadAndRemoved()
        {
            var postbox = AddPostbox(ann);
            var manager = new PostBoxManager();

            manager.SetUserDefaultPostbox(ann.Id, postbox.Id);
            Assert.Equal(postbox.Id, new PostBoxManager().GetUserDefaultPostbox(ann.Id).Id);
            manager.RemoveUserDefaultPostbox(ann.Id);
            Assert.Null(new PostBoxManager().GetUserDefaultPostbox(ann.Id));
        }

        [Fact]
        public void TheSystemAdminSearchesPostboxesByNameTypeOrAccount()
        {
            AddPostbox(ann, "Invoices", p => p.splitType = SplitTypes.DynamicBarcode);
            AddPostbox(bob, "Letters", p => p.splitType = SplitTypes.Keyword);
            AddPostbox(AddUser(AddOrganisation("ZZ9"), "eve@other.test"), "Misc");
            var manager = new PostBoxManager();
            // Builds the first page of up to ten results, sorted by Name.
            PostBoxesSearchModel Search(string text) => new PostBoxesSearchModel { SearchBy = text, SortBy = "Name", start = 0, length = 10 };

            // "barcode" matches the DynamicBarcode split type, and "zz9" matches the other account
            // number whatever its case.
            Assert.Equal(new[] { "Invoices" }, manager.GetFilteredPostItemsForSystemAdmin(Search("barcode"), out var total, out _).Select(p => p.Name));
            Assert.Equal(new[] { "Misc" }, manager.GetFilteredPostItemsForSystemAdmin(Search("zz9"), out _, out _).Select(p => p.Name));
            Assert.Equal(2, manager.GetFilteredPostItemsForSystemAdmin(Search("acme"), out total, out _).Count);
            // The "acme" search sets total to 2, and "eve@" matches eve's postbox by owner e-mail,
            // giving 3.
            Assert.Equal(3, total + manager.GetFilteredPostItemsForSystemAdmin(Search("eve@"), out _, out _).Count);
        }
    }
}
