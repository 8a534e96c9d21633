/*
 * Exercises PaymentManager, BalanceManager, OrganisationManager, AccountManager and StatusManager
 * against a BillingServer whose Url each test instance installs as the StripeApiBase app setting,
 * so the managers' Stripe calls reach that server. AddAccount seeds an active organisation, an
 * active administrator and a single top-up history row that holds the starting balance, and
 * AddAutoTopUpAccount adds a stored card and limits of 20 and 100 on top of that. The tests drive
 * the managers and then read back balances, organisation columns, the objects the server holds and
 * the titles of notifications. With Decline left untouched, an auto top-up ends as
 * AuthenticationRequired. Setting Decline to "insufficient_funds" gives InsufficientFunds, and
 * setting it to null lets the charge succeed.
 */
using System;
using System.Linq;
using ElnoLix.BL.Managers;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using StripeBilling;
using Xunit;
using static ElnoLix.BL.Tests.Accounts.AccountTests;

namespace ElnoLix.BL.Tests.Accounts
{
    /// <summary>
    /// Card payments and automatic top-up through Stripe.net, pointed by the StripeApiBase setting at the billing stand-in,
    /// which declines payments unless a test lets them through; the low-balance warning.
    /// </summary>
    public class PaymentTests : BlTest
    {
        /// <summary>
        /// Each test instance gets its own server, and xUnit builds a new PaymentTests for every
        /// fact, so Decline and attached cards never carry over from one test to the next.
        /// </summary>
        private readonly BillingServer billing = new BillingServer();

        /// <summary>
        /// Stops the billing server before the base class runs its own cleanup.
        /// </summary>
        public override void Dispose()
        {
            billing.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Runs after BlTest's constructor, so every manager created inside a test sees this
        /// setting.
        /// </summary>
        public PaymentTests() => SetAppSetting("StripeApiBase", billing.Url);

        private Organization AddAccount(decimal balance, Action<Organization> set = null)
        {
            var organisation = AddOrganisation(set: o => { o.AccountStatusId = (int)AccountStatusTypes.Active; set?.Invoke(o); });
            var admin = AddUser(organisation, "admin@acme.test", u => u.UserStatusId = (int)UserStatusTypes.Active);
            Db.Organizations.Find(organisation.Id).AdministratorUserProfile_Id = admin.Id;
            Save(new BalanceHistory { OrganizationId = organisation.Id, TransactionTypeId = (int)TransactionTypes.TopUp, TransactionAmount = balance, TransactionDate = DateTime.UtcNow.AddDays(-1) });
            return organisation;
        }

        /// <summary>
        /// The tests that use this start at 12.34 or 5, below the lower limit of 20, and a top-up
        /// is expected to bring the balance back to the upper limit of 100.
        /// </summary>
        private Organization AddAutoTopUpAccount(decimal balance) => AddAccount(balance, o =>
        {
            o.StripeCustomerId = "cus_1"; o.PaymentMethodId = "pm_1";
            o.IsAutoTopUpEnabled = true; o.AutoTopUpLowerLimit = 20m; o.AutoTopUpUpperLimit = 100m;
        });

        /// <summary>
        /// Reads every notification title in store order. The tests compare this against
        /// one-element arrays, so any extra notification fails them.
        /// </summary>
        private static string[] NotificationTitles() => Read(db => db.Notifications.Select(n => n.Title).ToArray());

        [Fact]
        public void CardSetupMakesTheCustomerOnceAndTheOldestCardIsTheDefault()
        {
            var organisation = AddAccount(0m);
            var manager = new PaymentManager();

            // An unknown organisation id throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => manager.InitiateCardSetup(999));
            Assert.EndsWith("_secret", manager.InitiateCardSetup(organisation.Id));
            // Setup is repeated for an organisation that already has a customer. The customer id
            // read afterwards still carries the administrator's email on the server.
            manager.InitiateCardSetup(organisation.Id);
            var customer = Read(db => db.Organizations.Find(organisation.Id).StripeCustomerId);
            Assert.Equal("admin@acme.test", (string)billing.Get(customer)["email"]);
            // With no brand given, AttachCard yields the Visa ending 4242 shown in the expected
            // list, and this first card's id is the one the organisation stores as
            // PaymentMethodId.
            var first = billing.AttachCard(customer);
            billing.AttachCard(customer, "mastercard", "5555");

            var cards = manager.GetPaymentMethods(customer).ToList();

            // Cards are expected masked as "**** " plus the last four digits, with the brand
            // capitalised, and only the first-attached card is marked default.
            Assert.Equal(new[] { ("**** 4242", "Visa", true), ("**** 5555", "Mastercard", false) }, cards.Select(c => (c.CardNumber, c.CardType, c.IsDefault)));
            Assert.Equal(first, Read(db => db.Organizations.Find(organisation.Id).PaymentMethodId));
        }

        [Fact]
        public void ADetachedDefaultCardIsForgotten()
        {
            var organisation = AddAccount(0m, o => o.StripeCustomerId = "cus_x");
            var manager = new PaymentManager();
            var card = billing.AttachCard("cus_x");
            // The friendly name is stored with the card and comes back through GetPaymentMethods.
            manager.UpdatePaymentMethod(card, "Office card");
            Assert.Equal("Office card", manager.GetPaymentMethods("cus_x").Single().FriendlyName);

            // Detaching the card that is also the organisation's default removes it from the
            // customer and also clears PaymentMethodId.
            manager.DeletePaymentMethod(card);

            Assert.Empty(manager.GetPaymentMethods("cus_x"));
            Assert.Null(Read(db => db.Organizations.Find(organisation.Id).PaymentMethodId));
        }

        [Fact]
        public void AManualPaymentIsAskedForInPenceAndStaysUnpaidUntilTheBrowserPays()
        {
            var organisation = AddAccount(0m, o => o.StripeCustomerId = "cus_1");
            var manager = new PaymentManager();

            // 12.34 pounds must reach the server as 1234 pence in gbp. The true argument goes with
            // setup_future_usage off_session on the intent.
            var secret = manager.CreatePaymentIntent(organisation, "admin@acme.test", null, 12.34m, true);

            // The client secret is the intent id followed by "_secret", so removing that suffix
            // gives the id to look up.
            var intent = billing.Get(secret.Replace("_secret", ""));
            Assert.Equal((1234L, "gbp", "off_session", "cus_1"), ((long)intent["amount"], (string)intent["currency"], (string)intent["setup_future_usage"], (string)intent["customer"]));
            // Nothing confirms the intent, so its status stays requires_payment_method.
            Assert.Equal("requires_payment_method", manager.GetPaymentIntentById((string)intent["id"]).Status);
        }

        [Fact]
        public void AutoTopUpChargesTheGapToTheUpperLimitWhenTheCardPays()
        {
            var organisation = AddAutoTopUpAccount(12.34m);
            billing.Decline = null;

            // From 12.34 the top-up charges 100 − 12.34 = 87.66, which is recorded as
            // LastTopUpAmount, and the balance lands exactly on 100.
            new PaymentManager().TryAutoTopUp(organisation.Id);

            Assert.Equal(100m, new BalanceManager().GetOrganisationBalance(organisation.Id));
            Assert.Equal(87.66m, Read(db => db.Organizations.Find(organisation.Id).LastTopUpAmount));
            Assert.Equal(new[] { "Auto top up success" }, NotificationTitles());
        }

        [Fact]
        public void ADeclinedAutoTopUpWaitsForAuthenticationAndIsNotRetried()
        {
            var organisation = AddAutoTopUpAccount(5m);
            var manager = new PaymentManager();

            manager.TryAutoTopUp(organisation.Id);
            // The second call must neither charge nor notify again, which is why the test expects
            // one failure notification and one intent waiting for authentication.
            manager.TryAutoTopUp(organisation.Id);

            var stored = Read(db => db.Organizations.Find(organisation.Id));
            Assert.Equal((true, (int?)AutoTopUpFailureTypes.AuthenticationRequired), (stored.AutoTopUpFailed, stored.AutoTopUpFailureType));
            Assert.Equal(5m, new BalanceManager().GetOrganisationBalance(organisation.Id));
            Assert.Equal(new[] { "Auto top up failed" }, NotificationTitles());
            Assert.Single(manager.GetAuthenticationRequiredPaymentIntents(organisation.Id));

            // Cancelling the waiting intents also resets AutoTopUpFailed, so automatic top-up can
            // run again.
            manager.CancelAuthenticationRequiredPaymentIntents(organisation.Id);

            Assert.Empty(manager.GetAuthenticationRequiredPaymentIntents(organisation.Id));
            Assert.False(Read(db => db.Organizations.Find(organisation.Id).AutoTopUpFailed));
        }

        [Fact]
        public void AnAutoTopUpThatFailedForFundsIsRetriedAfterADay()
        {
            var organisation = AddAutoTopUpAccount(5m);
            billing.Decline = "insufficient_funds";
            new PaymentManager().TryAutoTopUp(organisation.Id);
            Assert.Equal((int?)AutoTopUpFailureTypes.InsufficientFunds, Read(db => db.Organizations.Find(organisation.Id).AutoTopUpFailureType));

            billing.Decline = null;
            // A retry right after the failure is skipped even though the card would now pay, so
            // the balance stays at 5.
            new PaymentManager().TryAutoTopUp(organisation.Id);
            Assert.Equal(5m, new BalanceManager().GetOrganisationBalance(organisation.Id));

            // Backdating the failure by two days gets past the one-day wait, so the next attempt
            // charges 95 and the balance reaches 100.
            Db.Organizations.Find(organisation.Id).AutoTopUpFailureDate = DateTime.UtcNow.AddDays(-2);
            Db.SaveChanges();
            new PaymentManager().TryAutoTopUp(organisation.Id);
            Assert.Equal(100m, new BalanceManager().GetOrganisationBalance(organisation.Id));
        }

        [Fact]
        public void SavingAutoTopUpSettingsClearsAnEarlierFailure()
        {
            var organisation = AddAutoTopUpAccount(5m);
            // Decline is left untouched, so this records a failure that the settings change must
            // clear.
            new PaymentManager().TryAutoTopUp(organisation.Id);
            var admin = Read(db => db.UserProfiles.Single());

            // Saving new limits of 30 and 150 with card pm_2 resets the three failure fields to
            // false, 0 and null, and records admin as the user who agreed to auto top-up.
            new OrganisationManager().UpdateAutoTopUpDetails(admin, true, 30m, 150m, "pm_2");

            var stored = Read(db => db.Organizations.Find(organisation.Id));
            Assert.Equal((false, (int?)0, (DateTime?)null), (stored.AutoTopUpFailed, stored.AutoTopUpFailureType, stored.AutoTopUpFailureDate));
            Assert.Equal((30m, 150m, "pm_2", (Guid?)admin.Id), (stored.AutoTopUpLowerLimit, stored.AutoTopUpUpperLimit, stored.PaymentMethodId, stored.AutoTopUpAgreementUserProfileId));
        }

        [Fact]
        public void ChargingAnAccountTopsItUpFirst()
        {
            var organisation = AddAutoTopUpAccount(5m);
            billing.Decline = null;

            // 70 shows the order of steps: topping up 5 to 100 and then charging 30 leaves 70,
            // while charging first would leave −25 and a later top-up would end at 100.
            Assert.True(new AccountManager().ChargeAccount(organisation.Id, new InboundPostItem { OrganizationId = organisation.Id, AmountWithVAT = 30m }));

            Assert.Equal(70m, new BalanceManager().GetOrganisationBalance(organisation.Id));
        }

        /// <summary>
        /// Seeds the BalanceWarning template and its two placeholder codes, which the low-balance
        /// tests need in order to build the mail.
        /// </summary>
        private void AddLowBalanceTemplate() => Save(new EmailNotification
        {
            NotificationType = CustomNotificationEmailType.BalanceWarning, Content = "[account-name] is running low: [account-balance]", DisplayOnHUB = true, HUBContent = "Low balance"
        }, n => Save(new EmailNotificationType
        {
            Type = CustomNotificationEmailType.BalanceWarning,
            EmailNotificationFields = new[] { new EmailNotificationField { Code = "[account-name]" }, new EmailNotificationField { Code = "[account-balance]" } }
        }));

        [Fact]
        public void ALowBalanceIsWarnedAboutOnceADay()
        {
            AddLowBalanceTemplate();
            // 15 against a last top-up of 200 (7.5%) is warned about, while 25 (12.5%) in the next
            // test is not, so the threshold share lies between those two.
            var organisation = AddAccount(15m, o => o.LastTopUpAmount = 200m);
            var manager = new StatusManager();

            manager.NotifyLowBalance(organisation);
            // The second call falls within a day of the LastNotification set by the first call, so
            // only one mail and one notification result.
            manager.NotifyLowBalance(organisation);

            var mail = Mails().Single();
            Assert.Contains("To: admin@acme.test", mail);
            Assert.Contains("Org AC1 is running low", mail);
            Assert.NotNull(Read(db => db.Organizations.Find(organisation.Id).LastNotification));
            Assert.Equal(new[] { "Balance warning at x% of previous top up" }, NotificationTitles());
        }

        [Fact]
        public void ABalanceAboveTheShareOfTheLastTopUpIsNotWarnedAbout()
        {
            AddLowBalanceTemplate();
            var organisation = AddAccount(25m, o => o.LastTopUpAmount = 200m);

            new StatusManager().NotifyLowBalance(organisation);

            // With no warning sent, LastNotification also stays null.
            Assert.Empty(Mails());
            Assert.Null(Read(db => db.Organizations.Find(organisation.Id).LastNotification));
        }
    }
}
