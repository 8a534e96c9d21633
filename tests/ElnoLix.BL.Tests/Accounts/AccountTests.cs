/*
 * Integration tests for the account managers. Each test seeds rows through the base-class helpers
 * and calls one or more managers. It then checks the outcome through manager getters or through
 * Read. Read opens a separate context, so the values come from the database and not from the
 * context that made the change. The tests cover account lists, monthly account numbers,
 * organisation edits, status changes passed on to users, balance history and spend figures. They
 * also cover split configurations, charging against the balance, and package and trial changes.
 * Managers are created inline, and often a second instance is made to read back what the first one
 * wrote.
 */
using System;
using System.Linq;
using ElnoLix.BL.Managers;
using ElnoLix.BL.Model;
using ElnoLix.DL;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using Xunit;

namespace ElnoLix.BL.Tests.Accounts
{
    /// <summary>Organisations, balance, top-ups, spend, split configurations, charging, plans and packages.</summary>
    public class AccountTests : BlTest
    {
        /// <summary>Reads through a context of its own, so what the managers saved is seen.</summary>
        internal static T Read<T>(Func<ElnoLixContext, T> read)
        {
            // The context is disposed as soon as read returns. The delegate should therefore load
            // anything it needs, such as a navigation property (see the Permission check further
            // down), while the context is still open.
            using (var db = new ElnoLixContext())
                return read(db);
        }

        /// <summary>
        /// The package is named after the enum value, so tests can compare names such as
        /// "Professional". The optional action goes to Save together with the package's own
        /// permission row, so a test can choose the allowed features before the row is stored.
        /// </summary>
        private Package AddPackage(PackageTypes type, Action<Permission> permission = null) =>
            Save(new Package
            {
                Name = type.ToString(), PackageTypeId = (int)type, CreatedDate = DateTime.UtcNow,
                PackageSpec = new PackageSpec(), Permission = Save(new Permission { CreatedDate = DateTime.UtcNow }, permission)
            });

        /// <summary>
        /// The date defaults to now. Tests that group transactions by month pass an explicit date
        /// instead.
        /// </summary>
        private void AddHistory(Organization organization, TransactionTypes type, decimal amount, DateTime? date = null) =>
            Save(new BalanceHistory { OrganizationId = organization.Id, TransactionTypeId = (int)type, TransactionAmount = amount, TransactionDate = date ?? DateTime.UtcNow });

        [Fact]
        public void AccountListShowsEachOrganisationWithItsPackageAndActiveUsers()
        {
            var package = AddPackage(PackageTypes.Professional);
            var organisation = AddOrganisation("AC1", o => o.PackageId = package.Id);
            AddUser(organisation, "a@acme.test", u => u.UserStatusId = (int)UserStatusTypes.Active);
            // This user is stored as Deleted. It must not count towards ActiveUserCount, but it
            // still resolves to its organisation by profile id.
            var deleted = AddUser(organisation, "b@acme.test", u => u.UserStatusId = (int)UserStatusTypes.Deleted);

            var account = new AccountManager().GetAccountList().Single();

            // Two users exist and only the Active one is counted, so the expected count is 1.
            Assert.Equal(("AC1", "Professional", 1), (account.AccountNumber, account.PackageName, account.ActiveUserCount));
            Assert.Equal("Org AC1", new AccountManager().GetOrganizationByAccountNumber("AC1").Name);
            Assert.Equal(organisation.Id, new OrganisationManager().GetOrganisationByUserProfileId(deleted.Id).Id);
        }

        [Fact]
        public void NewOrganisationTakesTheNextAccountNumberOfTheMonth()
        {
            // An account number is "A", the year and month as yyMM, and a three-digit counter.
            // With counter 006 already taken this month, the generator must return 007.
            var prefix = "A" + DateTime.UtcNow.ToString("yyMM");
            AddOrganisation(prefix + "006");
            var manager = new OrganisationManager();

            var organisation = new Organization { Name = "New", AccountNumber = manager.GenerateAccountNumber(), CreatedDate = DateTime.UtcNow };
            manager.CreateOrganisation(organisation);

            Assert.Equal(prefix + "007", Read(db => db.Organizations.Find(organisation.Id).AccountNumber));
        }

        [Fact]
        public void AccountNumbersRestartInANewMonth()
        {
            // The creation date places this organisation in the previous month. Its counter
            // therefore has no effect, and the current month starts again at 001.
            AddOrganisation("A0001042", o => o.CreatedDate = DateTime.UtcNow.AddMonths(-1));

            Assert.Equal("A" + DateTime.UtcNow.ToString("yyMM") + "001", new OrganisationManager().GenerateAccountNumber());
        }

        [Fact]
        public void AnOrganisationsDetailsAdministratorAndPackageAreEdited()
        {
            var package = AddPackage(PackageTypes.Basic);
            var organisation = AddOrganisation(set: o => { o.AccountTypeId = 2; o.IsPricingVisible = true; });
            var admin = AddUser(organisation);
            var manager = new OrganisationManager();

            // City is sent here, but the address model that follows carries no City, and the
            // assertion expects null. The later address write wins for that column.
            manager.UpdateOrganizationDetails(organisation.Id, new OrganizationDetailsModel { Name = "Acme Ltd", City = "Leeds", WebSite = "acme.test" });
            manager.UpdateAddress(organisation.Id, new OrganizationAddressModel { Address1 = "1 High St", PostCode = "LS1 1AA" });
            manager.SetAdministratorUser(organisation.Id, admin);
            manager.SetPackage(organisation.Id, package.Id);

            // A fresh manager reads the results back, so nothing is served from the first
            // manager's context.
            var again = new OrganisationManager();
            var stored = again.GetOrganisationByAdministrator(admin.Id);
            Assert.Equal(("Acme Ltd", "1 High St", (string)null, "LS1 1AA", "acme.test"), (stored.Name, stored.Address1, stored.City, stored.PostCode, stored.WebSite));
            Assert.Equal("Basic", again.GetOrganisationPackage(organisation.Id).Name);
            Assert.True(again.GetIsPricingVisible(admin.Id));
            Assert.Equal(2, again.GetOrganisationType(admin.Id));
            // An id that administers no organisation falls back to the Individual account type.
            Assert.Equal((int)AccountTypes.Individual, again.GetOrganisationType(Guid.NewGuid()));
        }

        [Fact]
        public void ChangingTheAccountStatusSetsEveryUsersStatus()
        {
            var organisation = AddOrganisation(set: o => o.AccountStatusId = (int)AccountStatusTypes.Active);
            var user = AddUser(organisation, set: u => u.UserStatusId = (int)UserStatusTypes.Active);

            // Moving the account from Active to Suspended is expected to set the same status on
            // each of its users.
            new AccountManager().EditAccount(organisation.Id, new OrganizationModel { Name = "Renamed", AccountStatusId = (int)AccountStatusTypes.Suspended });

            Assert.Equal((int)UserStatusTypes.Suspended, Read(db => db.UserProfiles.Find(user.Id).UserStatusId));
            Assert.Equal("Renamed", Read(db => db.Organizations.Find(organisation.Id).Name));
        }

        [Fact]
        public void EditingAnAccountWithoutAStatusChangeLeavesUsersAlone()
        {
            var organisation = AddOrganisation(set: o => o.AccountStatusId = (int)AccountStatusTypes.Active);
            var user = AddUser(organisation, set: u => u.UserStatusId = (int)UserStatusTypes.Deleted);

            // The status is unchanged, so user statuses stay as they are, even a Deleted one.
            new AccountManager().EditAccount(organisation.Id, new OrganizationModel { Name = "Renamed", AccountStatusId = (int)AccountStatusTypes.Active });

            Assert.Equal((int)UserStatusTypes.Deleted, Read(db => db.UserProfiles.Find(user.Id).UserStatusId));
        }

        [Fact]
        public void ManualCreditAndDebitMoveTheBalance()
        {
            var organisation = AddOrganisation();
            var manager = new AccountManager();

            // A credit of 50 followed by a debit of 20 gives a balance of 30. It also leaves two
            // history rows, Given then Taken, in id order.
            manager.EditBalance(organisation.Id, true, 50m, "goodwill");
            manager.EditBalance(organisation.Id, false, 20m, "correction");

            Assert.Equal(30m, new BalanceManager().GetOrganisationBalance(organisation.Id));
            Assert.Equal(new[] { (int)TransactionTypes.AccountBalanceGiven, (int)TransactionTypes.AccountBalanceTaken },
                Read(db => db.BalanceHistories.OrderBy(h => h.Id).Select(h => h.TransactionTypeId).ToArray()));
        }

        [Fact]
        public void TopUpRaisesTheBalanceAndIsRememberedAsTheLastOne()
        {
            var organisation = AddOrganisation();
            var user = AddUser(organisation);
            var manager = new OrganisationManager();

            manager.TopUpAccountAmount(organisation.Id, user.Id, 100m, "card");
            // After the first top-up, IsFirstTopUp still reports true. Only the second top-up
            // turns it false.
            Assert.True(manager.IsFirstTopUp(user.Id));
            manager.TopUpAccountAmount(organisation.Id, user.Id, 40m, "card");

            Assert.False(manager.IsFirstTopUp(user.Id));
            // The last amount is 40 both from the getter and from the stored column. The balance
            // is 100 + 40 = 140.
            Assert.Equal(40m, manager.GetLastTopUpAmount(organisation.Id));
            Assert.Equal(40m, Read(db => db.Organizations.Find(organisation.Id).LastTopUpAmount));
            Assert.Equal(140m, new BalanceManager().GetOrganisationBalance(organisation.Id));
        }

        [Fact]
        public void MonthlySpendComparesTheLastTwoMonths()
        {
            var organisation = AddOrganisation();
            // month is the first day of the current month. Two months back there is 200 of post
            // expense. Last month has 100 of post expense plus a 50 deduction, which makes 150,
            // and the 500 top-up is not counted as spend.
            var month = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1);
            AddHistory(organisation, TransactionTypes.PostExpense, 200m, month.AddMonths(-2).AddDays(3));
            AddHistory(organisation, TransactionTypes.PostExpense, 100m, month.AddMonths(-1).AddDays(3));
            AddHistory(organisation, TransactionTypes.Deduction, 50m, month.AddMonths(-1).AddDays(4));
            AddHistory(organisation, TransactionTypes.TopUp, 500m, month.AddMonths(-1).AddDays(5));
            var manager = new AccountManager();

            // Each CalculateSpend call returns one row per organisation, and Single holds because
            // only one organisation exists.
            var twoMonthsAgo = manager.CalculateSpend(month.AddMonths(-2), month.AddMonths(-1)).Single();
            var lastMonth = manager.CalculateSpend(month.AddMonths(-1), month).Single();
            // The change is (150 - 200) / 200 = -25 percent. That is the -25 asserted below, next
            // to 200 and 150.
            manager.CalculateSpend(twoMonthsAgo, lastMonth, out var change, out var lastTwo, out var last);
            new OrganisationManager().UpdateSpentAmounts(organisation.Id, change, lastTwo, last);

            var stored = Read(db => db.Organizations.Find(organisation.Id));
            Assert.Equal((-25, 200m, 150m), (stored.ChangePercentage, stored.LastTwoMonthSpent, stored.LastMonthSpent));
        }

        [Fact]
        public void SpendAgainstAnEmptyEarlierMonthHasNoPercentage()
        {
            // With no earlier month there is nothing to divide by, so the percentage is null while
            // the last month's amount still comes through.
            new AccountManager().CalculateSpend(null, new MonthOrgSpentModel { AmountWithVAT = 10m }, out var change, out _, out var last);

            Assert.Null(change);
            Assert.Equal(10m, last);
        }

        [Fact]
        public void SplitConfigurationsAreCreatedEditedAndDeletedForAnOrganisation()
        {
            var organisation = AddOrganisation();
            var manager = new OrganisationManager();

            var configuration = new SplitConfiguration { Keyword = "Dear", PBID = "PB1" };
            // The organisation id is passed as a string. The stored configuration gets its Id
            // filled in, and that Id is used next.
            manager.CreateSplitConfiguration(organisation.Id.ToString(), configuration);
            // The update takes a new object that carries only the Id, the changed fields and
            // WatchZoneX. Reading it back gives 5f.
            manager.UpdateSplitConfiguration(new SplitConfiguration { Id = configuration.Id, Keyword = "Invoice", PBID = "PB2", WatchZoneX = 5 });

            var stored = new OrganisationManager().GetSplitConfiguration(configuration.Id);
            Assert.Equal(("Invoice", "PB2", 5f), (stored.Keyword, stored.PBID, stored.WatchZoneX));
            Assert.Equal(configuration.Id, Read(db => db.Organizations.Find(organisation.Id).SplitConfigurations.Single().Id));

            manager.DeleteSplitConfiguration(configuration.Id);
            // Once deleted, the getter returns null rather than throwing.
            Assert.Null(new OrganisationManager().GetSplitConfiguration(configuration.Id));
        }

        [Fact]
        public void ChargingAnAccountMustLeaveABalanceAboveZero()
        {
            var organisation = AddOrganisation();
            // The balance is 10. A charge of 10 would leave exactly zero and is refused. A charge
            // of 9.99 leaves 0.01 and is accepted.
            AddHistory(organisation, TransactionTypes.TopUp, 10m);
            var manager = new AccountManager();

            Assert.False(manager.ChargeAccount(organisation.Id, new InboundPostItem { Id = 7, OrganizationId = organisation.Id, AmountWithVAT = 10m }));
            Assert.True(manager.ChargeAccount(organisation.Id, new InboundPostItem { Id = 8, OrganizationId = organisation.Id, AmountWithVAT = 9.99m }));

            // Only the accepted charge writes a PostExpense row, which is why Single holds. That
            // row points at item 8.
            var charge = Read(db => db.BalanceHistories.Single(h => h.TransactionTypeId == (int)TransactionTypes.PostExpense));
            Assert.Equal((8, 9.99m), (charge.InboundItemId, charge.TransactionAmount));
            Assert.Equal(0.01m, new BalanceManager().GetOrganisationBalance(organisation.Id));
        }

        [Fact]
        public void ChangingThePlanEndsTheTrial()
        {
            var professional = AddPackage(PackageTypes.Professional);
            var organisation = AddOrganisation(set: o => { o.Trial = true; o.EndTrial = DateTime.UtcNow.AddDays(10); });

            // The organisation is on trial. Changing its plan switches Trial off and moves
            // EndTrial to about now, which the next assertions check against a one-minute bound.
            var package = new AccountManager().ChangeOrganizationPackageType(organisation.Id, PackageTypes.Professional);

            var stored = Read(db => db.Organizations.Find(organisation.Id));
            Assert.Equal((professional.Id, false), (stored.PackageId, stored.Trial));
            Assert.True(stored.EndTrial < DateTime.UtcNow.AddMinutes(1));
            Assert.Equal("Professional", new PackageManager().GetPackageByOrganizationId(organisation.Id).Name);
        }

        [Fact]
        public void ChangingThePlanOfAnAccountNotOnTrialKeepsItsTrialEndDate()
        {
            AddPackage(PackageTypes.Professional);
            // With Trial left unset, the plan change is expected to leave EndTrial exactly as
            // stored.
            var ended = new DateTime(2020, 1, 2, 0, 0, 0, DateTimeKind.Utc);
            var organisation = AddOrganisation(set: o => o.EndTrial = ended);

            new AccountManager().ChangeOrganizationPackageType(organisation.Id, PackageTypes.Professional);

            Assert.Equal(ended, Read(db => db.Organizations.Find(organisation.Id).EndTrial));
        }

        [Fact]
        public void EndingATrialClipsEachUsersPermissionsToThePackage()
        {
            // The package allows Mono, FirstClass and SecondClass and forbids Colour and
            // InboundPost. The user starts with Colour and InboundPost on and Mono off.
            AddPackage(PackageTypes.Basic, p => { p.Mono = true; p.Colour = false; p.FirstClass = true; p.SecondClass = true; p.InboundPost = false; });
            var organisation = AddOrganisation(set: o => { o.Trial = true; o.EndTrial = DateTime.UtcNow.AddDays(-1); });
            var user = AddUser(organisation, set: u => u.Permission = new Permission { CreatedDate = DateTime.UtcNow, Mono = false, Colour = true, SecondClass = true, InboundPost = true });
            var manager = new OrganisationManager();

            // The trial end date is already past, and GetTrialOrganisations returns exactly this
            // organisation.
            manager.EndTrialPeriod(manager.GetTrialOrganisations().Single(), PackageTypes.Basic);

            var permission = Read(db => db.UserProfiles.Find(user.Id).Permission);
            // Colour and inbound are not in the package; mono is then switched on, first class becomes available but off.
            Assert.Equal((true, (bool?)null, false, true, (bool?)null), (permission.Mono, permission.Colour, permission.FirstClass, permission.SecondClass, permission.InboundPost));
            Assert.False(Read(db => db.Organizations.Find(organisation.Id).Trial));
        }

        [Fact]
        public void ACustomPackageIsFoundForItsAccountElseTheAccountsOwnPackage()
        {
            var basic = AddPackage(PackageTypes.Basic);
            AddOrganisation("AC2", o => o.PackageId = basic.Id);
            var manager = new PackageManager();

            // The custom package is tied to account number AC1 even though no organisation carries
            // that number.
            var custom = manager.CreateEmptyPackage("AC1");

            Assert.Equal(custom.Id, new PackageManager().GetPackageByTypeId((int)PackageTypes.Custom, "AC1").Id);
            // AC2 has no custom package, so the custom lookup falls back to that organisation's
            // own Basic package.
            Assert.Equal(basic.Id, new PackageManager().GetPackageByTypeId((int)PackageTypes.Custom, "AC2").Id);
            Assert.Equal("Custom", new PackageManager().GetOldCustomPackage("AC1").Name);
        }
    }
}
