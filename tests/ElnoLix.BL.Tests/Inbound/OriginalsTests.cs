/*
 * Exercises paper-original requests. RequestOriginals accepts only items read by the requester,
 * directly or through a read share, and under sixty days old. It reprices each accepted item,
 * debits the balance and sets it to OriginalRequested. MarkAsRetrieved then sets OriginalRetrieved
 * and mails the requester. Both return a list of warning strings, empty on full success. One test
 * points StripeApiBase at a local BillingServer so that a low balance with auto top-up triggers a
 * card attempt that does not pay.
 */
using System;
using System.Linq;
using ElnoLix.BL.Managers;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using StripeBilling;
using Xunit;

namespace ElnoLix.BL.Tests.Inbound
{
    /// <summary>Paper originals of received items requested (priced, paid from the balance) and marked retrieved.</summary>
    public class OriginalsTests : InboundTest
    {
        private UserProfile Admin(Organization organisation) => Db.UserProfiles.Find(organisation.AdministratorUserProfile_Id);

        /// <summary>
        /// Seeds an item already read by the administrator, the state an originals request needs.
        /// The optional action runs last, so it can override those fields.
        /// </summary>
        private InboundPostItem AddRead(Organization organisation, Action<InboundPostItem> set = null) => AddInbound(organisation, i =>
        {
            i.StatusId = (int)InboundPostStatusTypes.Read; i.ReadByUserProfileId = organisation.AdministratorUserProfile_Id; set?.Invoke(i);
        });

        [Fact]
        public void ARequestedOriginalIsPaidForAndItsRetrievalIsMailedToTheRequester()
        {
            var organisation = AddAccount("AC1");
            var admin = Admin(organisation);
            var item = AddRead(organisation);

            Assert.Empty(new InboundPostItemManager().RequestOriginals(new[] { Enc(item.Id) }, admin));

            var stored = Read(db => db.InboundPostItems.Find(item.Id));
            // A request reprices the item to Cost 6, or 7.2 with VAT, and records the requester.
            Assert.Equal(((int)InboundPostStatusTypes.OriginalRequested, (Guid?)admin.Id, 6m, 7.2m), (stored.StatusId, stored.OriginalRequestedByUserProfileId, stored.Cost, stored.AmountWithVAT));
            var debit = Read(db => db.BalanceHistories.Single(b => b.InboundItemId == item.Id));
            // The balance is debited 6, the price without VAT, with a fixed reason.
            Assert.Equal(((int)TransactionTypes.Debit, 6m, "Original item requested."), (debit.TransactionTypeId, debit.TransactionAmount, debit.Reason));
            Assert.Equal(new[] { item.Id }, new InboundPostItemManager().GetOriginalRequests(null, null, 10).Select(i => i.Id));
            // A second request is refused: the item is no longer Read, so the whole selection
            // fails with one warning.
            Assert.StartsWith("All of the items that you have selected are either not read or already requested.", new InboundPostItemManager().RequestOriginals(new[] { Enc(item.Id) }, admin).Single());

            Assert.Empty(new InboundPostItemManager().MarkAsRetrieved(new[] { Enc(item.Id) }, admin));

            Assert.Equal((int)InboundPostStatusTypes.OriginalRetrieved, Read(db => db.InboundPostItems.Find(item.Id).StatusId));
            // Exactly one mail is sent, the retrieval notice to the administrator who requested
            // the original.
            var mail = Mails().Single();
            Assert.Contains("To: admin@AC1.test", mail);
            Assert.Contains("Subject: Original file has been retrieved", mail);
            // Marking as retrieved again finds nothing in Original Requested and returns one
            // warning.
            Assert.StartsWith("None of the items that you have selected are in status Original Requested.", new InboundPostItemManager().MarkAsRetrieved(new[] { Enc(item.Id) }, admin).Single());
        }

        [Fact]
        public void WithoutFundsAndWithACardThatDoesNotPayNothingIsRequested()
        {
            // A balance of 2 is short of the 6 an original costs. Auto top-up is on with a stored
            // customer and payment method, so the manager tries the card.
            var organisation = AddAccount("AC1", 2m, o =>
            {
                o.StripeCustomerId = "cus_1"; o.PaymentMethodId = "pm_1"; o.IsAutoTopUpEnabled = true; o.AutoTopUpLowerLimit = 20m; o.AutoTopUpUpperLimit = 100m;
            });
            var item = AddRead(organisation);
            using (var billing = new BillingServer())
            {
                // The app setting points billing calls at the local server inside the using block.
                SetAppSetting("StripeApiBase", billing.Url);
                var manager = new InboundPostItemManager();

                var warnings = manager.RequestOriginals(new[] { Enc(item.Id) }, Admin(organisation)).ToList();

                // The first warning asks for a top-up; the second names the 6.00 amount.
                Assert.Equal("There are insufficient funds to process your order. Please top up.", warnings[0]);
                Assert.Contains("6.00", warnings[1]);
            }
            // Both a top-up-failed and an insufficient-funds notification are stored, while the
            // item stays Read and the balance stays 2.
            Assert.Equal(new[] { "Auto top up failed", "Insufficient funds" }, Read(db => db.Notifications.Select(n => n.Title).OrderBy(t => t).ToList()));
            Assert.Equal((int)InboundPostStatusTypes.Read, Read(db => db.InboundPostItems.Find(item.Id).StatusId));
            Assert.Equal(2m, new BalanceManager().GetOrganisationBalance(organisation.Id));
        }

        [Fact]
        public void OnlyItemsReadByTheUserOrTheirShareAndUnderSixtyDaysOldAreRequested()
        {
            var organisation = AddAccount("AC1");
            var ann = AddMember(organisation, "ann@ac1.test");
            var unread = AddInbound(organisation);
            // This item was read by ann but created 61 days ago, past the sixty-day limit.
            var old = AddRead(organisation, i => { i.ReadByUserProfileId = ann.Id; i.CreatedDate = DateTime.UtcNow.AddDays(-61); });
            var shared = AddInbound(organisation);
            // This item was never read directly, but ann's share of it is marked read, which
            // qualifies it.
            Save(new InboundPostItemShare { InboundPostItemId = shared.Id, SharedWithUserProfileId = ann.Id, SharedByUserProfileId = organisation.AdministratorUserProfile_Id, IsRead = true });
            var user = Db.UserProfiles.Find(ann.Id);

            // A selection of only unread items is refused outright.
            Assert.StartsWith("All of the items that you have selected are either not read", new InboundPostItemManager().RequestOriginals(new[] { Enc(unread.Id) }, user).Single());
            var messages = new InboundPostItemManager().RequestOriginals(new[] { Enc(unread.Id), Enc(old.Id), Enc(shared.Id) }, user);

            // A mixed selection gives one partial-success warning, and only the shared item
            // reaches OriginalRequested.
            Assert.StartsWith("We could not request all selected items.", messages.Single());
            Assert.Equal(new[] { shared.Id }, Read(db => db.InboundPostItems.Where(i => i.StatusId == (int)InboundPostStatusTypes.OriginalRequested).Select(i => i.Id).ToList()));
        }
    }
}
