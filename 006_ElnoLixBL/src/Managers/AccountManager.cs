/*
 * Reads and edits organisation accounts and records money movements for them through DbContext.
 * The listing methods join each organisation to its package and project the result into a model,
 * and some of them count active users inside the same query. Balance changes are stored as
 * BalanceHistory rows. EditBalance saves a manual adjustment. ChargeAccount first asks
 * CanChargeAccount, which tries an auto top-up and reads the balance through the helper managers,
 * and only then adds a PostExpense row. The two CalculateSpend overloads sum charge rows per
 * organisation over a date range and turn two such sums into a month-on-month percentage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using System.Data.Entity;

namespace ElnoLix.BL.Managers
{
    public class AccountManager : BaseManager
    {
        /// <summary>
        /// These month-start dates are computed once from UtcNow in the constructor, so an instance
        /// kept past a month boundary still holds the months of the moment it was built.
        /// </summary>
        private readonly DateTime startDateOflastTwoMonth;
        private readonly DateTime startDateOflastMonth;
        private readonly DateTime startDateOfCurrentMonth;

        /// <summary>
        /// Each AccountManager creates its own helper managers. CanChargeAccount uses
        /// paymentManager, then balanceManager, then statusManager.
        /// </summary>
        private StatusManager statusManager;
        private PaymentManager paymentManager;
        private BalanceManager balanceManager;

        public AccountManager()
        {
            startDateOflastTwoMonth = FirstDayOfMonth(DateTime.UtcNow.AddMonths(-2));
            startDateOflastMonth = FirstDayOfMonth(DateTime.UtcNow.AddMonths(-1));
            startDateOfCurrentMonth = FirstDayOfMonth(DateTime.UtcNow);
            statusManager = new StatusManager();
            paymentManager = new PaymentManager();
            balanceManager = new BalanceManager();
        }

        public OrganizationModel GetOrganization(int organizationId)
        {
            // Find returns an already tracked entity without a query when one is loaded, and
            // yields null for an unknown id.
            var organization = DbContext.Organizations.Find(organizationId);
            return this.Mapper.GetMappedObject<Organization, OrganizationModel>(organization);
        }

        public OrganizationModel GetOrganizationByAccountNumber(string accountNumber)
        {
            // FirstOrDefault yields null when no account number matches, and if several rows share
            // the number, which one comes first is not fixed.
            var organization = DbContext.Organizations.Where(organization => organization.AccountNumber == accountNumber).FirstOrDefault();
            return this.Mapper.GetMappedObject<Organization, OrganizationModel>(organization);
        }

        /// <summary>
        /// The inner join leaves out organisations whose PackageId matches no package.
        /// ActiveUserCount becomes a correlated subquery that the database runs for each row.
        /// ToList runs the query at once, so any filtering or paging the caller adds to the
        /// returned IQueryable runs in memory over every row.
        /// </summary>
        public IQueryable<OrganizationModel> GetAccountList()
        {
            var query = from organization in DbContext.Organizations
                        join package in DbContext.Packages
                        on organization.PackageId equals package.Id
                        select new OrganizationModel()
                        {
                            Id = organization.Id,
                            Name = organization.Name,
                            AccountOwner = organization.AccountOwner,
                            CreatedDate = organization.CreatedDate,
                            PackageId = organization.PackageId,
                            Trial = organization.Trial,
                            EndTrial = organization.EndTrial,
                            PackageName = package.Name,
                            AccountNumber = organization.AccountNumber,
                            AccountTypeId = organization.AccountTypeId,
                            LastMonthSpent = organization.LastMonthSpent,
                            LastTwoMonthSpent = organization.LastTwoMonthSpent,
                            ChangePercentage = organization.ChangePercentage,
                            ActiveUserCount = DbContext.UserProfiles.Where(user => user.OrganizationId == organization.Id && user.UserStatusId == (int)UserStatusTypes.Active).Count(),
                            LastItemSentDate = organization.LastItemSentDate,
                            AccountStatusId = organization.AccountStatusId
                        };

            return query.ToList().AsQueryable();

        }

        /// <summary>
        /// This uses the same join and columns as GetAccountList, but ActiveUserCount is fixed at
        /// 0, so no per-row user count is queried. The result is also materialised before it is
        /// returned.
        /// </summary>
        public IQueryable<OrganizationNoBalanceModel> GetAccountNoBalanceNoUsersList()
        {
            var query = from organization in DbContext.Organizations
                        join package in DbContext.Packages
                        on organization.PackageId equals package.Id
                        select new OrganizationNoBalanceModel()
                        {
                            Id = organization.Id,
                            Name = organization.Name,
                            AccountOwner = organization.AccountOwner,
                            CreatedDate = organization.CreatedDate,
                            PackageId = organization.PackageId,
                            Trial = organization.Trial,
                            EndTrial = organization.EndTrial,
                            PackageName = package.Name,
                            AccountNumber = organization.AccountNumber,
                            AccountTypeId = organization.AccountTypeId,
                            LastMonthSpent = organization.LastMonthSpent,
                            LastTwoMonthSpent = organization.LastTwoMonthSpent,
                            ChangePercentage = organization.ChangePercentage,
                            ActiveUserCount = 0,
                            LastItemSentDate = organization.LastItemSentDate,
                            AccountStatusId = organization.AccountStatusId
                        };

            return query.ToList().AsQueryable();

        }

        /// <summary>
        /// Unlike the two methods above, this returns the query without running it. A caller's
        /// Where, OrderBy or Skip is therefore translated into the same SQL as the active-user
        /// subquery, and nothing runs until enumeration, which needs the DbContext to still be
        /// usable.
        /// </summary>
        public IQueryable<OrganizationNoBalanceModel> GetAccountsNoBalanceList()
        {
            var query = from organization in DbContext.Organizations
                        join package in DbContext.Packages
                        on organization.PackageId equals package.Id
                        select new OrganizationNoBalanceModel()
                        {
                            Id = organization.Id,
                            Name = organization.Name,
                            AccountOwner = organization.AccountOwner,
                            CreatedDate = organization.CreatedDate,
                            PackageId = organization.PackageId,
                            Trial = organization.Trial,
                            EndTrial = organization.EndTrial,
                            PackageName = package.Name,
                            AccountNumber = organization.AccountNumber,
                            AccountTypeId = organization.AccountTypeId,
                            LastMonthSpent = organization.LastMonthSpent,
                            LastTwoMonthSpent = organization.LastTwoMonthSpent,
                            ChangePercentage = organization.ChangePercentage,
                            ActiveUserCount = DbContext.UserProfiles.Where(user => user.OrganizationId == organization.Id && user.UserStatusId == (int)UserStatusTypes.Active).Count(),
                            LastItemSentDate = organization.LastItemSentDate,
                            AccountStatusId = organization.AccountStatusId
                        };

            return query;
        }

        /// <summary>
        /// Only a BalanceHistory row is added; no balance field on the organisation is changed
        /// here. isAdding only picks the transaction type, and the amount is stored exactly as
        /// passed. The row is attributed to the organisation's administrator profile and saved at
        /// once.
        /// </summary>
        public void EditBalance(int organizationId, bool isAdding, decimal amount, string reseaon)
        {
            var organization = DbContext.Organizations.Find(organizationId);
            var balanceHistory = new BalanceHistory()
            {
                TransactionAmount = amount,
                UserProfileId = organization.AdministratorUserProfile_Id,
                TransactionDate = DateTime.UtcNow,
                TransactionTypeId = isAdding ? (int)TransactionTypes.AccountBalanceGiven : (int)TransactionTypes.AccountBalanceTaken,
                Reason = reseaon,
                OrganizationId = organization.Id
            };

            DbContext.BalanceHistories.Add(balanceHistory);
            DbContext.SaveChanges();
        }

        public void EditAccount(int organizationId, OrganizationModel model)
        {
            var organization = DbContext.Organizations.Find(organizationId);
            organization.AccountOwner = model.AccountOwner;
            organization.Name = model.Name;
            organization.AccountTypeId = model.AccountTypeId;
            organization.IsPricingVisible = model.IsPricingVisible;
            organization.IsFastTrackingEnabled = model.IsFastTrackingEnabled;

            // This first save stores the plain field edits even if the status step after it fails.
            DbContext.SaveChanges();

            // Users are touched only when the status really changes. The new value is set on the
            // organisation and, cast to UserStatusTypes, on every user of it, and the second
            // SaveChanges writes them together.
            if(organization.AccountStatusId != model.AccountStatusId)
            {
                organization.AccountStatusId = model.AccountStatusId;
                ApplyAccountStatusToOrganisationUsers(organizationId, (UserStatusTypes)model.AccountStatusId);
                DbContext.SaveChanges();
            }

        }

        /// <summary>
        /// The trial is always ended and EndTrial set to the current UTC time, even when the
        /// organisation was not on trial, unlike ChangeOrganizationPackageType.
        /// </summary>
        public void ChangeOrganizationPackage(int organizationId, int packageId)
        {
            var organization = DbContext.Organizations.Find(organizationId);
            organization.PackageId = packageId;
            organization.Trial = false;
            organization.EndTrial = DateTime.UtcNow;

            DbContext.SaveChanges();
        }
        /// <summary>
        /// Takes the first package of the given type, and First throws InvalidOperationException
        /// when none exists. EndTrial is only overwritten when the organisation was still on trial,
        /// so an earlier end date is otherwise kept.
        /// </summary>
        public Package ChangeOrganizationPackageType(int organizationId, PackageTypes packageTypes)
        {
            Package package = DbContext.Packages.First(x => x.PackageTypeId == (int)packageTypes);
            var organization = DbContext.Organizations.Find(organizationId);
            organization.PackageId = package.Id;
            if (organization.Trial)
            {
                organization.Trial = false;
                organization.EndTrial = DateTime.UtcNow;
            }

            DbContext.SaveChanges();
            return package;
        }

        /// <summary>
        /// What each organisation was charged (with VAT) from <paramref name="from"/> up to
        /// <paramref name="to"/>: its balance history rows for items and deductions.
        /// </summary>
        public List<MonthOrgSpentModel> CalculateSpend(DateTime from, DateTime to)
        {
            // Only rows of these transaction types count as charges; every other type is ignored.
            var chargeTypes = new[]
            {
                (int)TransactionTypes.PostExpense, (int)TransactionTypes.EmailExpense, (int)TransactionTypes.Deduction,
                (int)TransactionTypes.Debit, (int)TransactionTypes.Payment
            };
            // The range is half-open, so a row dated exactly at `to` belongs to the next range and
            // consecutive month starts can be passed without counting a row twice. Rows with no
            // organisation are skipped. Organisations with no matching rows are missing from the
            // list rather than listed with zero.
            return DbContext.BalanceHistories
                .Where(h => h.TransactionDate >= from && h.TransactionDate < to && h.OrganizationId != null && chargeTypes.Contains(h.TransactionTypeId))
                .GroupBy(h => h.OrganizationId)
                .Select(g => new MonthOrgSpentModel { OrgId = (int)g.Key, AmountWithVAT = g.Sum(h => h.TransactionAmount) })
                .ToList();
        }

        /// <summary>
        /// Either argument may be null, which is read as zero spend for that month.
        /// </summary>
        public void CalculateSpend(MonthOrgSpentModel spentLastTwoMonth, MonthOrgSpentModel spentLastMonth, out int? changes, out decimal lastTwoSpend, out decimal lastSpend)
        {
            changes = 0;
            lastTwoSpend = 0.000m;
            lastSpend = 0.000m;

            if (spentLastTwoMonth != null)
            {
                lastTwoSpend = spentLastTwoMonth.AmountWithVAT;
            }
            if (spentLastMonth != null)
            {
                lastSpend = spentLastMonth.AmountWithVAT;
            }
            // Example: both months zero gives 0. An earlier month of zero with later spend gives
            // null, which also avoids dividing by zero. Otherwise 200 then 150 gives
            // (150-200)/200*100 = -25, and 300 then 400 gives 33.33, which the int cast truncates
            // to 33.
            if (lastSpend == 0.000m && lastTwoSpend == 0.000m)
            {
                changes = 0;
            }
            else if (lastTwoSpend == 0.000m)
            {
                changes = null;
            }
            else
            {
                changes = (int)((lastSpend - lastTwoSpend) / lastTwoSpend * 100);
            }
        }

        /// <summary>
        /// Nothing is written when the check fails. On success one PostExpense row for the item's
        /// AmountWithVAT is saved, and it takes its organisation from item.OrganizationId, while
        /// the check uses organizationId.
        /// </summary>
        public bool ChargeAccount(int organizationId, InboundPostItem item)
        {
            var chargeSuccess = CanChargeAccount(organizationId, item.AmountWithVAT);
            if (chargeSuccess)
            {
                AddHistoryRecord(item, TransactionTypes.PostExpense);
                DbContext.SaveChanges();
            }

            return chargeSuccess;
        }

        /// <summary>
        /// This loads every user of the organisation and only changes tracked entities. The caller
        /// must call SaveChanges, as EditAccount does.
        /// </summary>
        private void ApplyAccountStatusToOrganisationUsers(int organizationId, UserStatusTypes userStatusType)
        {
            List<UserProfile> users = DbContext.UserProfiles.Where(x => x.OrganizationId == organizationId).ToList();
            foreach (UserProfile user in users)
            {
                user.UserStatusId = (int)userStatusType;
            }
        }

        /// <summary>
        /// The row is only added to the context; ChargeAccount's SaveChanges writes it.
        /// </summary>
        private void AddHistoryRecord(InboundPostItem item, TransactionTypes transactionType)
        {
            var balanceHistory = new BalanceHistory()
            {
                TransactionAmount = item.AmountWithVAT,
                TransactionDate = DateTime.UtcNow,
                TransactionTypeId = (int)transactionType,
                InboundItemId = item.Id,
                OrganizationId = item.OrganizationId
            };

            DbContext.BalanceHistories.Add(balanceHistory);
        }

        /// <summary>
        /// The top-up attempt comes before the balance is read, so the check sees the balance after
        /// it. The remainder must be strictly above zero: a balance of 10.00 with an amount of
        /// 10.00 leaves 0 and is refused, while an amount of 4.00 leaves 6.00 and passes. Nothing
        /// is deducted here. NotifyLowBalance is called for every approved charge.
        /// </summary>
        private bool CanChargeAccount(int organizationId, decimal amountWithVAT)
        {
            bool chargeSuccess = false;
            paymentManager.TryAutoTopUp(organizationId);
            var accoutBalance = balanceManager.GetOrganisationBalance(organizationId);
           

            if ((accoutBalance - amountWithVAT) > 0.000m)
            {
                var organization = DbContext.Organizations.Find(organizationId);
                statusManager.NotifyLowBalance(organization);
                chargeSuccess = true;
            }

            return chargeSuccess;
        }

        //Instead of rewritting the userpoolmanager to AWS CIP and the seediddatahandler, we will use this function to normalize them to existing entries
        public void AddNormalizedNameAndEmail(string userId)
        {
            // userId is bound as the positional parameter @p0 instead of being placed in the SQL
            // text. Only the row with that Id gets upper-cased copies of Email and UserName, and
            // an unknown Id changes nothing.
            this.DbContext.Database.ExecuteSqlCommand("Update AspNetUsers\r\n" +
                "                     set NormalizedEmail = UPPER(Email), NormalizedUserName = UPPER(UserName)\r\n" +
                "                     WHERE Id = @p0", userId);
        }
    }
}
