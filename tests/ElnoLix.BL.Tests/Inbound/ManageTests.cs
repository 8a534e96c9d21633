/*
 * Covers what happens to received items after ingest, using items seeded directly with AddInbound
 * rather than scans. The tests check listing and unread counts, marking read and unread, field
 * edits and access checks. They also check that deletion refunds the price as a credit, that
 * reassignment by send reference or account number reprices the item, and that charging keeps the
 * balance above zero. Most results are read back through Read or a new manager instance, so they
 * come from stored rows.
 */
using System;
using System.Linq;
using ElnoLix.BL.Managers;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using Xunit;

namespace ElnoLix.BL.Tests.Inbound
{
    /// <summary>Reading and managing received items: lists, read state, edits, deletion with credit, assignment and charging.</summary>
    public class ManageTests : InboundTest
    {
        /// <summary>
        /// Loads the account administrator with its Permission navigation included.
        /// </summary>
        private UserProfile Admin(Organization organisation) => Read(db => db.UserProfiles.Include("Permission").Single(u => u.Id == organisation.AdministratorUserProfile_Id));

        [Fact]
        public void AnAccountsItemsAreListedReadMarkedUnreadAndEdited()
        {
            var organisation = AddAccount("AC1");
            var admin = Admin(organisation);
            var item = AddInbound(organisation);
            // These two items are there to be left out of the lists below: one awaits approval,
            // the other is a split item whose split has not started.
            AddInbound(organisation, i => i.StatusId = (int)InboundPostStatusTypes.AwaitingApproval);
            AddInbound(organisation, i => { i.IsSplitItem = true; i.SplitStatusId = (int)InboundSplitStatusTypes.NotStarted; });
            var outsider = Admin(AddAccount("AC2"));
            var manager = new InboundPostItemManager();

            Assert.Equal(new[] { item.Id }, manager.GetAllForOrganization(organisation.Id).Select(i => i.Id));
            Assert.Equal(new[] { item.Id }, manager.GetInboundItemsForOrganizationPaging(organisation.Id).Items.Select(i => i.Id));
            // Only the plain Received item counts as unread.
            Assert.Equal(1, manager.GetUnreadCountForOrganization(organisation.Id));

            // Marking as read stores status Read and the reader's id, as the next lines check.
            manager.MarkAsRead(item.UniqueNumberReference, admin);

            // The item-or-share unread count for the admin, called with true, drops to 0.
            Assert.Equal(0, manager.GetItemOrShareUnreadCountForOrganization(organisation.Id, admin.Id, true));
            Assert.Equal(((int)InboundPostStatusTypes.Read, (Guid?)admin.Id), Read(db => db.InboundPostItems.Where(i => i.Id == item.Id).Select(i => new { i.StatusId, i.ReadByUserProfileId }).ToList().Select(i => (i.StatusId, i.ReadByUserProfileId)).Single()));
            // MarkAsUnread takes ids through Enc and returns an empty string here; the unread
            // count goes back to 1.
            Assert.Equal("", new InboundPostItemManager().MarkAsUnread(new[] { Enc(item.Id) }, admin.Id));
            Assert.Equal(1, new InboundPostItemManager().GetUnreadCountForOrganization(organisation.Id));

            // Update is keyed by Id and stores the four text fields given.
            new InboundPostItemManager().Update(new InboundPostItemModel { Id = item.Id, Notes = "n", ShortDescription = "d", Reference = "r", Sender = "s" });

            var stored = new InboundPostItemManager().GetByUniqueNumberReference(item.UniqueNumberReference);
            Assert.Equal(("n", "d", "r", "s"), (stored.Notes, stored.ShortDescription, stored.Reference, stored.Sender));
            // The access check takes either a reference or an id; the AC2 administrator has no
            // access to the AC1 item.
            Assert.True(manager.HasInboundOrSharedAccessToItem(admin, item.UniqueNumberReference));
            Assert.False(manager.HasInboundOrSharedAccessToItem(outsider, item.Id));
        }

        [Fact]
        public void DeletingAPaidItemCreditsItsPriceAndRemovesItsChargesAndShares()
        {
            var organisation = AddAccount("AC1");
            // The item is paid and worth 3.6 with VAT. It has a matching PostExpense charge and
            // one share.
            var item = AddInbound(organisation, i => { i.IsPaid = true; i.AmountWithVAT = 3.6m; });
            Save(new BalanceHistory { OrganizationId = organisation.Id, InboundItemId = item.Id, TransactionTypeId = (int)TransactionTypes.PostExpense, TransactionAmount = 3.6m, TransactionDate = DateTime.UtcNow });
            Save(new InboundPostItemShare { InboundPostItemId = item.Id, SharedWithUserProfileId = AddMember(organisation, "b@ac1.test").Id, SharedByUserProfileId = organisation.AdministratorUserProfile_Id });

            new InboundPostItemManager().Delete(new[] { Enc(item.Id) });

            // Delete removes the item, its shares and its charges together.
            Assert.False(Read(db => db.InboundPostItems.Any() || db.InboundPostItemShares.Any() || db.BalanceHistories.Any(b => b.InboundItemId == item.Id)));
            var credit = Read(db => db.BalanceHistories.Single(b => b.TransactionTypeId == (int)TransactionTypes.Credit));
            // The refund is one Credit for the full 3.6 with VAT. Its reason names the item's
            // reference, and it is recorded against the account administrator.
            Assert.Equal((3.6m, "Delete inbound item " + item.UniqueNumberReference, (Guid?)organisation.AdministratorUserProfile_Id), (credit.TransactionAmount, credit.Reason, credit.UserProfileId));
        }

        [Fact]
        public void AssigningAnItemByPostLinkOrAccountMovesItAndRepricesIt()
        {
            var organisation = AddAccount("AC1");
            var sent = AddSendItem(AddMember(organisation, "clerk@ac1.test"));
            // The item is an unassigned DRE item with four pages and zero cost, awaiting approval.
            var item = AddInbound(null, i => { i.StatusId = (int)InboundPostStatusTypes.AwaitingApproval; i.IsDRE = true; i.NumberOfPages = 4; i.Cost = 0m; });
            var manager = new InboundPostItemManager();

            manager.AssignInboundItem(item.Id, false, null, sent.UniqueNumberReference);

            var stored = Read(db => db.InboundPostItems.Single());
            // Assigning by send reference sets both the account and the link, and reprices the
            // four pages to 3, or 3.6 with VAT.
            Assert.Equal(((int?)organisation.Id, (int?)sent.Id, 3m, 3.6m), (stored.OrganizationId, stored.PostItemId, stored.Cost, stored.AmountWithVAT));
            // An unknown reference or account number throws InvalidOperationException with these
            // messages.
            Assert.Equal("Invalid PostLink™.", Assert.Throws<InvalidOperationException>(() => manager.AssignInboundItem(item.Id, false, null, "NOPE")).Message);
            Assert.Equal("Invalid account number.", Assert.Throws<InvalidOperationException>(() => manager.AssignInboundItem(item.Id, true, "NOPE", null)).Message);

            var other = AddAccount("AC2");
            // With the flag true the account number is used: the item moves to AC2 and its send
            // link is cleared.
            new InboundPostItemManager().AssignInboundItem(item.Id, true, "AC2", null);

            stored = Read(db => db.InboundPostItems.Single());
            Assert.Equal(((int?)other.Id, (int?)null), (stored.OrganizationId, stored.PostItemId));
        }

        [Fact]
        public void AnItemIsChargedOnlyWhenTheBalanceStaysAboveZero()
        {
            // A balance of 1.2 equals this item's price, so charging would leave exactly zero and
            // is refused. An item with no account cannot be charged either.
            var organisation = AddAccount("AC1", balance: 1.2m);
            var item = AddInbound(organisation);
            var manager = new InboundPostItemManager();

            Assert.False(manager.ChargeAccountForItem(item.Id));
            Assert.False(manager.ChargeAccountForItem(AddInbound(null).Id));
            // A top-up of 0.01 lifts the balance to 1.21; the failed attempts left the item
            // unpaid.
            Save(new BalanceHistory { OrganizationId = organisation.Id, TransactionTypeId = (int)TransactionTypes.TopUp, TransactionAmount = 0.01m, TransactionDate = DateTime.UtcNow });
            Assert.False(Read(db => db.InboundPostItems.Find(item.Id).IsPaid));

            // Charging now succeeds and leaves 1.21 − 1.2 = 0.01.
            Assert.True(new InboundPostItemManager().ChargeAccountForItem(item.Id));

            Assert.True(Read(db => db.InboundPostItems.Find(item.Id).IsPaid));
            Assert.Equal(0.01m, new BalanceManager().GetOrganisationBalance(organisation.Id));
        }
    }
}
