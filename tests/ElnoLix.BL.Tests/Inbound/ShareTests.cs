/*
 * Covers sharing of received items with users and with support, and of data and post items with
 * support. ShareUnshareWithUsers takes the full list of wanted recipients: ids left out are
 * unshared, and only new recipients are mailed. Its effect is read back through share counts,
 * paging, read state and access checks. Other tests show who may withdraw shares, and that a share
 * with support has an end date a set number of minutes ahead and mails the smptEmail address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElnoLix.BL.Managers;
using ElnoLix.BL.Mapper;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using Xunit;

namespace ElnoLix.BL.Tests.Inbound
{
    /// <summary>Received items shared with users and with support; send and data items shared with support.</summary>
    public class ShareTests : InboundTest
    {
        private UserProfile Admin(Organization organisation) => Db.UserProfiles.Find(organisation.AdministratorUserProfile_Id);

        /// <summary>
        /// Sharing takes a UserProfileModel, so the profile is reloaded and mapped.
        /// </summary>
        private UserProfileModel AsModel(UserProfile user) => ElnolixAutomapperWrapper.To<UserProfileModel>(Db.UserProfiles.Find(user.Id));

        /// <summary>
        /// Takes the address after "To: " from each captured mail, keeping capture order.
        /// </summary>
        private static List<string> MailsTo() => Mails().Select(m => m.Split('\n').First(l => l.StartsWith("To: ")).Trim().Substring(4)).ToList();

        [Fact]
        public void SharingMailsEachNewRecipientAndUnsharingWithdrawsTheOthers()
        {
            var organisation = AddAccount("AC1");
            var admin = AsModel(Admin(organisation));
            var ann = AddMember(organisation, "ann@ac1.test");
            var bob = AddMember(organisation, "bob@ac1.test");
            var item = AddInbound(organisation);

            new InboundPostItemShareManager().ShareUnshareWithUsers(item.Id, new[] { ann.Id, bob.Id }, admin);

            // Each new recipient gets one mail.
            Assert.Equal(new[] { "ann@ac1.test", "bob@ac1.test" }, MailsTo().OrderBy(m => m));
            var shares = new InboundPostItemShareManager();
            // The display lists both shared users joined by <br />.
            Assert.Equal("Ann Lee<br />Ann Lee", shares.GetSharedUsersDisplay(item.Id));
            Assert.Equal(1, shares.GetUnreadCountForUser(ann.Id));
            Assert.Equal(item.Id, shares.GetInboundItemsForUserPaging(ann.Id, 1, 10, null, false).Items.Single().InboundPostItemId);
            // Reading through the share clears ann's count, and MarkAsUnread for ann by item id
            // makes it 1 again.
            shares.MarkAsRead(shares.GetAllForUser(ann.Id).Single().Id);
            Assert.Equal(0, new InboundPostItemManager().GetItemOrShareUnreadCountForOrganization(organisation.Id, ann.Id, false));
            Assert.Equal("", new InboundPostItemManager().MarkAsUnread(new[] { Enc(item.Id) }, ann.Id));
            Assert.Equal(1, new InboundPostItemShareManager().GetUnreadCountForUser(ann.Id));
            Assert.True(new InboundPostItemManager().HasInboundOrSharedAccess(Db.UserProfiles.Find(ann.Id)));

            // Leaving ann out withdraws her share. Bob already had his share, so no mail is sent
            // and the total stays at 2.
            new InboundPostItemShareManager().ShareUnshareWithUsers(item.Id, new[] { bob.Id }, admin);

            var manager = new InboundPostItemManager();
            Assert.False(manager.HasInboundOrSharedAccessToItem(Db.UserProfiles.Find(ann.Id), item.Id));
            Assert.True(manager.HasInboundOrSharedAccessToItem(Db.UserProfiles.Find(bob.Id), item.Id));
            Assert.Equal(2, Mails().Count);

            // Adding ann back reuses her withdrawn row, so there are still only two rows and
            // neither is deleted. She is mailed again.
            new InboundPostItemShareManager().ShareUnshareWithUsers(item.Id, new[] { ann.Id, bob.Id }, admin);

            Assert.Equal(new[] { false, false }, Read(db => db.InboundPostItemShares.OrderBy(s => s.Id).Select(s => s.IsDeleted).ToList()));
            Assert.Equal("ann@ac1.test", MailsTo().Last());
        }

        [Fact]
        public void ASharerWithoutInboundAccessWithdrawsOnlyTheirTeamsSharesAndAnotherAccountChangesNothing()
        {
            var organisation = AddAccount("AC1");
            var sharer = AddMember(organisation, "sam@ac1.test");
            var ann = AddMember(organisation, "ann@ac1.test");
            var bob = AddMember(organisation, "bob@ac1.test");
            // The sharer and ann are in one team; bob is not.
            Save(new Team { Name = "T", OrganizationId = organisation.Id, TeamMembers = new List<TeamMember>
            {
                new TeamMember { UserProfileId = sharer.Id, Permission = new TeamMemberPermission(), CreatedDate = DateTime.UtcNow },
                new TeamMember { UserProfileId = ann.Id, Permission = new TeamMemberPermission(), CreatedDate = DateTime.UtcNow }
            } });
            var item = AddInbound(organisation);
            new InboundPostItemShareManager().ShareUnshareWithUsers(item.Id, new[] { ann.Id, bob.Id }, AsModel(Admin(organisation)));

            // An empty list from another account's administrator removes nothing.
            new InboundPostItemShareManager().ShareUnshareWithUsers(item.Id, new Guid[0], AsModel(Admin(AddAccount("AC2"))));
            Assert.Equal(2, new InboundPostItemShareManager().GetAllForItem(item.Id).Count());

            // A sharer without inbound access, passing null, withdraws only shares held by their
            // own team members: ann's goes and bob's stays.
            new InboundPostItemShareManager().ShareUnshareWithUsers(item.Id, null, AsModel(sharer));

            Assert.Equal(new[] { bob.Id }, new InboundPostItemShareManager().GetAllForItem(item.Id).Select(s => s.SharedWithUserProfileId));
        }

        [Fact]
        public void SupportGetsTheAccountsOwnItemsForTheConfiguredIntervalAndAMail()
        {
            var organisation = AddAccount("AC1");
            var own = AddInbound(organisation);
            var foreign = AddInbound(AddAccount("AC2"));

            // Only the account's own item is shared; the AC2 item is skipped.
            new InboundPostItemManager().ShareItemsWithSupport(new[] { Enc(own.Id), Enc(foreign.Id) }, Admin(organisation));

            var end = Read(db => db.InboundPostItems.Include("ShareDetails").Single(i => i.Id == own.Id).ShareDetails.EndDate.Value);
            // The support share ends about sixty minutes after the call.
            Assert.InRange(end, DateTime.UtcNow.AddMinutes(59), DateTime.UtcNow.AddMinutes(60));
            Assert.Equal(new[] { own.Id }, new InboundPostItemManager().GetSharedItems().Select(i => i.Id));
            var mail = Mails().Single();
            Assert.Contains("To: " + Setting("smptEmail"), mail);
            Assert.Contains("Subject: Org AC1/AC1 has shared an inbound item with Support", mail);
        }

        [Fact]
        public void DataItemsAndPostTrayItemsAreSharedWithSupport()
        {
            var organisation = AddAccount("AC1");
            var admin = Admin(organisation);
            var data = Save(new DataItem { URN = "D1", PostedByUserProfileId = admin.Id, DataItemType = DataItemTypes.Primary, CreatedDate = DateTime.UtcNow });
            var tray = AddPostItem(admin, PostStatusTypes.PostTray);
            var posted = AddPostItem(admin);

            // The 30 passed here gives end dates about thirty minutes ahead, as the range checks
            // below show.
            new DataItemShareManager().ShareItems(new List<string> { "D1" }, admin, 30);
            var message = new PostItemsManager().ShareItems(new[] { Enc(tray.Id), Enc(posted.Id) }, admin, 30);

            // The posted item is not in Post Tray, so it is named in the message and not shared,
            // while the tray item is shared.
            Assert.Equal("Unable to share items because they are not in Post Tray: " + posted.UniqueNumberReference, message);
            Assert.InRange(Read(db => db.DataItems.Include("ShateDetails").Single().ShateDetails.EndDate.Value), DateTime.UtcNow.AddMinutes(29), DateTime.UtcNow.AddMinutes(30));
            Assert.Equal(new[] { true, false }, Read(db => db.PostItems.Include("ShateDetails").OrderBy(p => p.Id).Select(p => p.ShateDetails != null).ToList()));
            // Each shared data or tray item sends one mail to the support address.
            Assert.Equal(2, Mails().Count(m => m.Contains("Subject: Org AC1/AC1 has shared an item with Support") && m.Contains("To: " + Setting("smptEmail"))));
        }
    }
}
