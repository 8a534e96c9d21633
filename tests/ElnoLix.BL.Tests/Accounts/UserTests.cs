/*
 * Exercises UserProfileManager, UserProfileAPIManager and AccountManager on users built either
 * through the managers or through AddActive, which marks a user active with a given role. The
 * tests cover creating a user together with its organisation, refused links, the circle of users
 * each role sees, paging and sorting, e-mail lookup in any case, profile pictures written to disk
 * through PostedFile, menus and type rights by role, team mates, consumer domains, and the
 * normalised columns of AspNetUsers rows inserted with raw SQL.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using ElnoLix.BL.Managers;
using ElnoLix.BL.Managers.API;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;
using Xunit;
using static ElnoLix.BL.Tests.Accounts.AccountTests;

namespace ElnoLix.BL.Tests.Accounts
{
    /// <summary>User profiles, roles, hierarchy, paging, profile pictures, menus and rights, the AspNetUsers normalising.</summary>
    public class UserTests : BlTest
    {
        /// <summary>
        /// A minimal upload whose SaveAs writes the file name as the content, so a real file exists
        /// on disk for the replace and delete checks.
        /// </summary>
        private class PostedFile : HttpPostedFileBase
        {
            private readonly string name;
            public PostedFile(string name) { this.name = name; }
            public override string FileName => name;
            public override void SaveAs(string filename) => File.WriteAllText(filename, name);
        }

        /// <summary>
        /// set runs last, so it can override the Active status, as the deleted-user case does.
        /// </summary>
        private UserProfile AddActive(Organization organisation, string email, UserRoles role, Action<UserProfile> set = null) =>
            AddUser(organisation, email, u => { u.UserStatusId = (int)UserStatusTypes.Active; u.AspRoleId = (int)role; set?.Invoke(u); });

        [Fact]
        public void AUserIsCreatedWithItsOrganisationGivenARoleAndPlacedUnderASuperUser()
        {
            var manager = new UserProfileManager();
            // Creates the profile and its new organisation in one call. super.OrganizationId is
            // then used to link ann.
            var super = manager.CreateUserProfile(new UserProfile { Id = Guid.NewGuid(), Email = "boss@acme.test", FirstName = "Bo", LastName = "Ss", UserStatusId = 1, CreatedDate = DateTime.UtcNow },
                new Organization { Name = "Acme", AccountNumber = "AC1", CreatedDate = DateTime.UtcNow });
            manager.SetRole(super, UserRoles.SuperUser);
            manager.UpdateUserProfile(super);

            var user = new UserProfile { Id = Guid.NewGuid(), Email = "ann@acme.test", UserStatusId = 1, CreatedDate = DateTime.UtcNow };
            manager.LinkUserToOrganisation(user, super.OrganizationId);
            manager.SetSuperUser(user, super.Id);
            manager.SetRole(user, UserRoles.RegularUser);
            // ann is linked, placed under super and given a role before this single create stores
            // her.
            manager.CreateUserProfile(user);

            var again = new UserProfileManager();
            Assert.Equal(UserRoles.SuperUser, again.GetRole(again.GetUserProfileByEmail("boss@acme.test")));
            Assert.Equal("ann@acme.test", again.GetAllLinkedUsers(super.Id).Single().Email);
            Assert.Equal("Bo Ss", again.GetSuperUserName(user));
            Assert.Equal("AC1", again.GetOrganizationAccountNumber(user.OrganizationId));
            // A super user's list holds the super user and the users linked under them.
            Assert.Equal(new[] { "ann@acme.test", "boss@acme.test" }, again.GetAllUsersByUser(super).Select(u => u.Email).OrderBy(e => e));
        }

        [Fact]
        public void EachRoleSeesItsOwnCircleOfUsers()
        {
            var acme = AddOrganisation("AC1");
            var admin = AddActive(acme, "admin@acme.test", UserRoles.Administrator);
            var super = AddActive(acme, "super@acme.test", UserRoles.SuperUser);
            AddActive(acme, "other-super@acme.test", UserRoles.SuperUser);
            AddActive(acme, "gone@acme.test", UserRoles.RegularUser, u => u.UserStatusId = (int)UserStatusTypes.Deleted);
            var regular = AddActive(AddOrganisation("AC2"), "ann@other.test", UserRoles.RegularUser);
            var manager = new UserProfileManager();

            // The administrator sees admin, super and other-super. The deleted user and the AC2
            // user are left out.
            Assert.Equal(3, manager.GetAllUsersByUser(admin).Count());
            // A super user sees themselves and the administrator, but not the other super user.
            Assert.Equal(new[] { "admin@acme.test", "super@acme.test" }, manager.GetAllUsersByUser(super).Select(u => u.Email).OrderBy(e => e));
            Assert.Empty(manager.GetAllUsersByUser(regular));
            Assert.Equal(new[] { "admin@acme.test" }, manager.GetAdministratorUsers(acme.Id).Select(u => u.Email));
            // The two super users plus the administrator.
            Assert.Equal(3, manager.GetAllSuperAndAdminUsersPerOrganisation(acme.Id).Count());
        }

        [Fact]
        public void LinkingToAnUnknownOrganisationOrSuperUserIsRefused()
        {
            var manager = new UserProfileManager();
            var user = new UserProfile { Id = Guid.NewGuid() };

            // Assert.Throws requires exactly Exception, not a subclass, so each refusal must throw
            // the base type.
            Assert.Throws<Exception>(() => manager.LinkUserToOrganisation(user, 999));
            Assert.Throws<Exception>(() => manager.SetSuperUser(user, Guid.NewGuid()));
            Assert.Throws<Exception>(() => manager.LinkUserToOrganisation(user, (Organization)null));
        }

        [Fact]
        public void AnOrganisationsUsersArePaged()
        {
            var acme = AddOrganisation();
            foreach (var name in new[] { "c", "a", "d", "b", "e" })
                AddActive(acme, name + "@acme.test", UserRoles.RegularUser, u => u.Permission = new Permission { CreatedDate = DateTime.UtcNow, Mono = true });
            AddActive(AddOrganisation("AC2"), "x@other.test", UserRoles.RegularUser);

            // Page 2 of size 2 sorted by Email ascending splits a,b | c,d | e, giving c and d.
            // Five items make three pages, and the AC2 user is excluded.
            var page = new UserProfileManager().GetUserProfilesForOrganizationPaging(acme.Id, 2, 2, "Email", true);

            Assert.Equal((5, 3), (page.TotalItems, page.TotalPages));
            Assert.Equal(new[] { "c@acme.test", "d@acme.test" }, page.Items.Select(u => u.Email));
            // Colour was never set yet reads false, so an unset flag comes back as false rather
            // than null.
            Assert.True(page.Items.All(u => u.IsActive && u.Permission.Mono == true && u.Permission.Colour == false));
        }

        [Fact]
        public void TheApiLooksUsersUpByEmailWhateverTheCase()
        {
            var user = AddActive(AddOrganisation(), "Ann@Acme.test", UserRoles.RegularUser);
            AddUser(AddOrganisation("AC2"), "off@acme.test", u => u.UserStatusId = (int)UserStatusTypes.Inactive);
            var manager = new UserProfileAPIManager();

            Assert.Equal(user.Id, manager.GetUserProfileByName("ann@acme.TEST").Id);
            Assert.Equal(user.Id, manager.GetUserProfileIdByEmail("ANN@acme.test"));
            Assert.True(manager.IsUserActive("ann@acme.test"));
            Assert.False(manager.IsUserActive("off@acme.test"));
            // An unknown e-mail gives null instead of throwing.
            Assert.Null(manager.GetUserProfileIdByEmail("nobody@acme.test"));
        }

        [Fact]
        public void AProfilePictureReplacesTheOldOneAndCanBeDeleted()
        {
            var user = AddUser(AddOrganisation(), "pic@acme.test");
            var manager = new UserProfileManager();

            var first = manager.UploadProfileImage(new PostedFile("me.png"), user);
            // Each upload returns the physical path, and the second upload removes the first file.
            var second = manager.UploadProfileImage(new PostedFile("me2.png"), user);

            Assert.False(File.Exists(first));
            // The virtual path is ~/ProfileImages/ plus the e-mail, then PictureId, an underscore
            // and the file name, and FileHelper.GetFilePath maps it back to the path the upload
            // returned.
            Assert.Equal($"~/ProfileImages/pic@acme.test/{user.PictureId}_me2.png", manager.GetProfileImage(user));
            Assert.Equal(FileHelper.GetFilePath(manager.GetProfileImage(user)), second);

            manager.DeleteProfileImage(user);

            Assert.False(File.Exists(second));
            // Deleting clears PictureId on the object passed in, after which GetProfileImage
            // returns an empty string.
            Assert.Null(user.PictureId);
            Assert.Equal(string.Empty, manager.GetProfileImage(user));
        }

        /// <summary>
        /// SiteMenuId is the lower-cased name and SiteMenuLink is a slash followed by the name.
        /// </summary>
        private static MenuItem Menu(int order, string name) => new MenuItem { Order = order, Name = name, SiteMenuId = name.ToLower(), SiteMenuLink = "/" + name };

        [Fact]
        public void MenusAndRightsFollowTheRoles()
        {
            Save(new SiteMenuItem { Group = "Main", Role = "Admin", MenuItems = new[] { Menu(2, "Users"), Menu(1, "Home") } });
            Save(new SiteMenuItem { Group = "Main", Role = "User", MenuItems = new[] { Menu(1, "Home") } });
            Save(new SiteMenuItem { Group = "Main", Role = "Auditor", MenuItems = new[] { Menu(3, "Audit") } });
            Save(new TypePermission { Type = "Invoice", Role = "Admin" });
            var manager = new UserProfileManager();

            // Admin and User both give Home, and it appears once. Items come out by Order (Home 1,
            // Users 2), and the Auditor menu is left out.
            Assert.Equal(new[] { "Home", "Users" }, manager.GetMenuItems("Main", new[] { "Admin", "User" }).Select(m => m.Name));
            // A right holds when any of the given roles has it.
            Assert.True(manager.HasRights("Invoice", new[] { "User", "Admin" }));
            Assert.False(manager.HasRights("Invoice", new[] { "User" }));
        }

        [Fact]
        public void TeamMatesAndConsumerDomainsAreFound()
        {
            var acme = AddOrganisation();
            var ann = AddUser(acme, "ann@acme.test");
            var bob = AddUser(acme, "bob@acme.test");
            AddUser(acme, "cid@acme.test");
            Save(new Team { Name = "Post", OrganizationId = acme.Id, TeamMembers = new[] { new TeamMember { UserProfileId = ann.Id, CreatedDate = DateTime.UtcNow, Permission = new TeamMemberPermission() }, new TeamMember { UserProfileId = bob.Id, CreatedDate = DateTime.UtcNow, Permission = new TeamMemberPermission() } } });
            Save(new ConsumerEmailDomain { DomainName = "gmail.example" });
            var manager = new UserProfileManager();

            // ann's team mates leave out ann herself and cid, who is in no team.
            Assert.Equal(new[] { "bob@acme.test" }, manager.GetAllUsersInSameTeams(ann.Id).Select(u => u.Email));
            Assert.True(manager.IsConsumerEmailDomain("me@gmail.example"));
            Assert.False(manager.IsConsumerEmailDomain("me@acme.test"));
        }

        [Fact]
        public void TheSignInRowsGetUpperCaseNormalisedNamesAndEmails()
        {
            // Only Id, Email and UserName are filled, so the normalised columns and
            // ConcurrencyStamp start unset.
            Db.Database.ExecuteSqlCommand("INSERT INTO AspNetUsers (Id, Email, UserName) VALUES ('1', 'ann@acme.test', 'ann'), ('2', 'bob@acme.test', 'bob')");

            new AccountManager().AddNormalizedNameAndEmail("1");
            // AddNormalizedNameAndEmail takes the row Id, while MigrateUserToDotNetCore takes the
            // e-mail and, as the expected "/1" shows, also sets ConcurrencyStamp.
            new UserProfileManager().MigrateUserToDotNetCore("bob@acme.test");

            // Joins both normalised values and the IS NOT NULL test, which renders as 0 or 1 in
            // the expected strings.
            var rows = Db.Database.SqlQuery<string>("SELECT NormalizedEmail || '/' || NormalizedUserName || '/' || (ConcurrencyStamp IS NOT NULL) FROM AspNetUsers ORDER BY Id").ToList();
            Assert.Equal(new[] { "ANN@ACME.TEST/ANN/0", "BOB@ACME.TEST/BOB/1" }, rows);
        }
    }
}
