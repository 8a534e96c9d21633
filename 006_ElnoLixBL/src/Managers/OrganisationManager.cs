/*
 * Reads and updates organisation records through the DbContext inherited from BaseManager. It
 * covers trial and package status, address and details, top-up balance history, account-number
 * generation, split configurations and auto top-up settings. Most write methods load the
 * organisation with GetOrganisationById, change fields and call SaveChanges at once, so each call
 * is its own save. EndTrialPeriod moves an organisation onto a package and reconciles each
 * member's permission flags against that package's permission. The auto top-up methods save their
 * own changes first, then call UpdateOrganizationAutoTopupFailed, which clears the failure state
 * in a second save.
 */
using System;
using System.Linq;
using ElnoLix.DL.Entities;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.BL.Model;
using System.Collections.Generic;
using ElnoLix.Utilities.Enums;
using System.Reflection;
using System.Data.Entity;
using ElnoLix.Utilities;

namespace ElnoLix.BL.Managers
{
    public class OrganisationManager : BaseManager, IOrganisationManager
    {
        public Organization GetOrganisationById(int? organisationId)
        {
            // Returns null when no row matches; the update methods below that call it expect an
            // existing id.
            Organization organisation = DbContext.Organizations.FirstOrDefault(o => o.Id == organisationId);

            return organisation;
        }

        public Organization GetOrganisationByAdministrator(Guid userId)
        {
            Organization organisations = DbContext.Organizations.FirstOrDefault(o => o.AdministratorUserProfile_Id == userId);

            return organisations;
        }

        public Organization GetOrganisationByUserProfileId(Guid userId)
        {
            // Find looks among the context's tracked entities before querying the database; the
            // organisation is then read through the user's navigation property.
            UserProfile user = DbContext.UserProfiles.Find(userId);

            return user.Organization;
        }

        public IQueryable<Organization> GetAllActiveOrganisations()
        {
            // Stays an IQueryable, so filters or paging that callers add still run in the
            // database.
            IQueryable<Organization> activeOrganizations = DbContext.Organizations.Where
                (o => o.AccountStatusId == (int)AccountStatusTypes.Active);

            return activeOrganizations;
        }

        public IQueryable<Organization> GetTrialOrganisations()
        {
            // Selects trial organisations whose end moment is already past, compared against the
            // current UTC time.
            IQueryable<Organization> activeOrganizations = DbContext.Organizations.Where
                (o => o.Trial == true && o.EndTrial < DateTime.UtcNow);

            return activeOrganizations;
        }

        public IQueryable<Organization> GetTrialOrganisations(int days)
        {
            // The match is by calendar date, not by moment. With days = 3, trials ending at any
            // time on today-plus-three (UTC) match, because TruncateTime strips the time part of
            // EndTrial in SQL. With days = 0, trials ending today match.
            DateTime today = DateTime.UtcNow.Date;
            DateTime endTrialDate = today.AddDays(days);

            IQueryable<Organization> activeOrganizations = DbContext.Organizations.Where
                (o => o.Trial == true && DbFunctions.TruncateTime(o.EndTrial) == endTrialDate.Date);

            return activeOrganizations;
        }

        public void CreateOrganisation(Organization organisation)
        {
            // The new row is written before the call returns.
            DbContext.Organizations.Add(organisation);
            DbContext.SaveChanges();
        }

        public void SetAdministratorUser(int organisationId, UserProfile userProfile)
        {
            var organisation = GetOrganisationById(organisationId);
            // Only the profile's id is stored on the organisation; the profile itself is not
            // attached or changed.
            organisation.AdministratorUserProfile_Id = userProfile.Id;
            DbContext.SaveChanges();
        }

        public bool GetIsPricingVisible(Guid UserId)
        {
            // Loads the user's organisation through the navigation property and reads its pricing
            // flag.
            var organization = DbContext.UserProfiles.FirstOrDefault(u => u.Id == UserId).Organization;

            var isPricingVisible = organization.IsPricingVisible;

            return isPricingVisible;
        }

        public void UpdateSpentAmounts(int id, int? changes, decimal lastTwoSpend, decimal lastSpend)
        {
            // Note the argument order: lastTwoSpend comes before lastSpend, and each is assigned
            // to its field by name. The change percentage is stored as given, including null.
            var organization = GetOrganisationById(id);
            organization.ChangePercentage = changes;
            organization.LastMonthSpent = lastSpend;
            organization.LastTwoMonthSpent = lastTwoSpend;
            DbContext.SaveChanges();
        }

        public void SetPackage(int organisationId, int packageId)
        {
            var organisation = GetOrganisationById(organisationId);
            organisation.PackageId = packageId;
            DbContext.SaveChanges();
        }

        public void UpdateAddress(int organizationId, OrganizationAddressModel model)
        {
            // Unlike the methods that use GetOrganisationById, a missing organisation is ignored
            // here and nothing is saved.
            var organization = DbContext.Organizations.FirstOrDefault(o => o.Id == organizationId);

            if (organization == null)
            {
                return;
            }

            organization.Address1 = model.Address1;
            organization.Address2 = model.Address2;
            organization.City = model.City;
            organization.PostCode = model.PostCode;

            DbContext.SaveChanges();
        }

        public void UpdateOrganizationDetails(int organizationId, OrganizationDetailsModel model)
        {
            var organization = DbContext.Organizations.FirstOrDefault(o => o.Id == organizationId);

            if (organization == null)
            {
                return;
            }

            // Every listed field is overwritten from the model, so null or empty model values
            // replace the stored ones.
            organization.Name = model.Name;
            organization.IndustryTypeId = model.IndustryTypeId;
            organization.OrganizationTypeId = model.OrganizationTypeId;
            organization.RegistrationNumber = model.RegistrationNumber;
            organization.Address1 = model.Address1;
            organization.Address2 = model.Address2;
            organization.City = model.City;
            organization.PostCode = model.PostCode;
            organization.PhoneNumber = model.PhoneNumber;
            organization.WebSite = model.WebSite;

            DbContext.SaveChanges();
        }

        public int GetOrganisationType(Guid userId)
        {
            // Projecting to Organization gives null both when the user does not exist and when the
            // user has no organisation. Either case is reported as an Individual account.
            var organization = DbContext.UserProfiles.Where(u => u.Id == userId).Select(x => x.Organization).FirstOrDefault();

            if (organization == null)
            {
                return (int)AccountTypes.Individual;
            }

            var result = organization.AccountTypeId;

            return result;
        }

        public Package GetOrganisationPackage(int organisationId)
        {
            // An unknown organisation returns null instead of reaching the navigation property.
            var organization = DbContext.Organizations.FirstOrDefault(o => o.Id == organisationId);

            if (organization == null)
            {
                return null;
            }

            return organization.Package;
        }

        public decimal GetLastTopUpAmount(int organisationId)
        {
            var organization = GetOrganisationById(organisationId);

            // The amount comes from balance history, not from the organisation's LastTopUpAmount
            // field. It takes top-up rows made by any user of the organisation, newest
            // TransactionDate first.
            var lastTopUpAmount = DbContext.BalanceHistories
                .Where(b => b.UserProfile.OrganizationId == organisationId && b.TransactionTypeId == (int)TransactionTypes.TopUp)
                .OrderByDescending(b => b.TransactionDate).FirstOrDefault();

            if (lastTopUpAmount != null)
            {
                return lastTopUpAmount.TransactionAmount;
            }
            else
            {
                // With no top-up history the amount is zero rather than null.
                return decimal.Zero;
            }
        }

        public void TopUpAccountAmount(int organisationId, Guid userId, decimal amount, string reason)
        {
            var organization = GetOrganisationById(organisationId);
            // The field and the new history row are both written by the single SaveChanges below,
            // so they are persisted together.
            organization.LastTopUpAmount = amount;
            
            var newTransaction = new BalanceHistory()
            {
                TransactionAmount = amount,
                UserProfileId = userId,
                TransactionDate = DateTime.UtcNow,
                TransactionTypeId = (int)TransactionTypes.TopUp,
                Reason = reason,
                OrganizationId = organisationId
            };

            DbContext.BalanceHistories.Add(newTransaction);
            
            DbContext.SaveChanges();
        }

        public bool IsFirstTopUp(Guid userId)
        {
            // Counts every top-up row for this user and is true only for exactly one. Zero top-ups
            // gives false, and so does two or more.
            var topUps = DbContext.BalanceHistories.Where(b => b.UserProfileId == userId && b.TransactionTypeId == (int)TransactionTypes.TopUp).ToList();
            return topUps.Count() == 1;
        }

        public string GenerateAccountNumber()
        {
            // Account numbers have the form A, two-digit year, two-digit month, then a counter
            // padded to three digits. The counter continues only if the last loaded organisation
            // has an account number and was created in the current UTC month; otherwise it
            // restarts at 1. Example: if that number ends in 041 and was made this month, the next
            // ends in 042; in a new month the first ends in 001.
            int number = 1;
            // All organisations are loaded and the last one in the returned order is taken; the
            // query applies no ordering.
            var lastOrganisation = DbContext.Organizations.ToList().LastOrDefault();
            if (lastOrganisation != null && !string.IsNullOrEmpty(lastOrganisation.AccountNumber))
            {
                if (lastOrganisation.CreatedDate.Year == DateTime.UtcNow.Year && lastOrganisation.CreatedDate.Month == DateTime.UtcNow.Month)
                {
                    // Only the last three characters are parsed, so the counter must sit at the
                    // end of the stored number. int.Parse throws if those characters are not
                    // digits.
                    string numberString = lastOrganisation.AccountNumber.Substring(lastOrganisation.AccountNumber.Length - 3);
                    number = int.Parse(numberString);
                    number++;
                }
                else
                {
                    number = 1;
                }
            }

            // D3 pads the counter to at least three digits, so 7 becomes 007.
            string accountNumber = string.Format("A{0}{1}{2}", DateTime.UtcNow.ToString("yy"), DateTime.UtcNow.ToString("MM"), number.ToString("D3"));
            return accountNumber;
        }

        public SplitConfiguration GetSplitConfiguration(int id)
        {
            SplitConfiguration splitConfiguration = DbContext.SplitConfiguration.FirstOrDefault(s => s.Id == id);

            return splitConfiguration;
        }

        public void CreateSplitConfiguration(string organizationId, SplitConfiguration splitConfiguration)
        {
            // int.Parse throws FormatException for a non-numeric id string. Adding through the
            // organisation's collection lets Entity Framework link the configuration to that
            // organisation when saving.
            var organisation = GetOrganisationById(int.Parse(organizationId));
            splitConfiguration.CreatedDate = DateTime.UtcNow;
            organisation.SplitConfigurations.Add(splitConfiguration);
            DbContext.SaveChanges();
        }

        public void UpdateSplitConfiguration(SplitConfiguration splitConfiguration)
        {
            // Only the keyword, PBID and watch-zone fields are copied from the incoming object,
            // and UpdatedDate is stamped. Other stored values, such as CreatedDate, are kept.
            SplitConfiguration splitConfigurationInDb = DbContext.SplitConfiguration.FirstOrDefault(s => s.Id == splitConfiguration.Id);

            splitConfigurationInDb.Keyword = splitConfiguration.Keyword;
            splitConfigurationInDb.PBID = splitConfiguration.PBID;
            splitConfigurationInDb.WatchZoneX = splitConfiguration.WatchZoneX;
            splitConfigurationInDb.WatchZoneY = splitConfiguration.WatchZoneY;
            splitConfigurationInDb.WatchZoneWidth = splitConfiguration.WatchZoneWidth;
            splitConfigurationInDb.WatchZoneHeight = splitConfiguration.WatchZoneHeight;
            splitConfigurationInDb.UpdatedDate = DateTime.UtcNow;

            DbContext.SaveChanges();
        }

        public void DeleteSplitConfiguration(int id)
        {
            // An unknown id is ignored and nothing is saved.
            var splitConfiguration = DbContext.SplitConfiguration.FirstOrDefault(s => s.Id == id);
            if (splitConfiguration != null)
            {
                DbContext.SplitConfiguration.Remove(splitConfiguration);
                DbContext.SaveChanges();
            }
        }

        public void EndTrialPeriod(Organization organization, PackageTypes packageTypes)
        {
            // These members are never compared or changed when reconciling user permissions with
            // the package.
            string[] ignoredProperties = new string[]{
                nameof(Permission.Id),
                nameof(Permission.CreatedDate),
                nameof(Permission.UpdatedDate),
                nameof(Permission.FastTracking)
            };

            // First throws when no package has the requested type. Below, the organisation leaves
            // trial with EndTrial set to now.
            var package = DbContext.Packages
                .First(x => x.PackageTypeId == (int)packageTypes);
            organization.PackageId = package.Id;
            organization.Trial = false;
            organization.EndTrial = DateTime.UtcNow;

            var packagePermission = package.Permission;

            // Each user's Permission is reconciled with the package's Permission one property at a
            // time.
            var users = this.DbContext.UserProfiles.Where(u => u.OrganizationId == organization.Id);
            foreach (var user in users)
            {
                var permission = user.Permission;

                // Rules per property, as (user, package): (true, false) becomes null and (null,
                // true) becomes false. Equal values stay unchanged, and so do other pairs such as
                // (false, true) or (true, null). Every compared property is cast to bool?, so
                // Permission's other readable members must be nullable booleans or be listed in
                // ignoredProperties.
                foreach (var prop in permission.GetType().GetProperties())
                {
                    if (prop.CanRead && !ignoredProperties.Contains(prop.Name))
                    {
                        var permissionProp = prop.GetValue(permission, null);
                        var packagePermissionProp = prop.GetValue(packagePermission, null);

                        if ((bool?)permissionProp != (bool?)packagePermissionProp)
                        {
                            if ((bool?)packagePermissionProp == false)
                            {
                                prop.SetValue(permission, null);
                            }
                            if ((bool?)permissionProp == null && (bool?)packagePermissionProp == true)
                            {
                                prop.SetValue(permission, false);
                            }
                        }
                    }
                }

                // Within the Mono/Colour and FirstClass/SecondClass pairs, when one is false and
                // its partner is null, the false one becomes true. Example: Mono false with Colour
                // null leaves Mono true.
                if (permission.Mono == false && permission.Colour == null)
                {
                    permission.Mono = true;
                }
                if (permission.Mono == null && permission.Colour == false)
                {
                    permission.Colour = true;
                }
                if (permission.FirstClass == false && permission.SecondClass == null)
                {
                    permission.FirstClass = true;
                }
                if (permission.FirstClass == null && permission.SecondClass == false)
                {
                    permission.SecondClass = true;
                }
            }

            // One SaveChanges writes the organisation and all permission changes together.
            DbContext.SaveChanges();
        }

        public void UpdateStripeCustomerId(int organisationId, string stripeCustomerId)
        {
            var organization = GetOrganisationById(organisationId);
            organization.StripeCustomerId = stripeCustomerId;
            DbContext.SaveChanges();
        }

        public void UpdateAutoTopUpDetails(UserProfile userProfile, bool isAutoTopUpEnabled, decimal lowerLimit, decimal upperLimit, string paymentMethodId)
        {
            // The organisation is found from userProfile.OrganizationId, and userProfile.Id is
            // recorded as the agreeing user, with the agreement time in UTC.
            var organization = GetOrganisationById(userProfile.OrganizationId);
            organization.IsAutoTopUpEnabled = isAutoTopUpEnabled;
            organization.AutoTopUpLowerLimit = lowerLimit;
            organization.AutoTopUpUpperLimit = upperLimit;
            organization.PaymentMethodId = paymentMethodId;
            organization.AutoTopUpAgreementDate = DateTime.UtcNow;
            organization.AutoTopUpAgreementUserProfileId = userProfile.Id;
            DbContext.SaveChanges();
            // Runs after the first save and clears any earlier failure flag, type and date in a
            // second save.
            UpdateOrganizationAutoTopupFailed(organization.Id, null);
        }

        public void UpdatePaymentMethodId(int organizationId, string autoTopUpPaymentId)
        {
            var organization = GetOrganisationById(organizationId);
            organization.PaymentMethodId = autoTopUpPaymentId;
            DbContext.SaveChanges();
            // Changing the payment method likewise clears a recorded auto top-up failure.
            UpdateOrganizationAutoTopupFailed(organizationId, null);
        }

        public void UpdateOrganizationAutoTopupFailed(int organizationId, AutoTopUpFailureTypes? failureType)
        {
            var organization = GetOrganisationById(organizationId);
            // A null failureType clears the state: flag false, type 0, date null. Any other value
            // sets the flag, stores its integer value and stamps the current UTC time.
            organization.AutoTopUpFailed = failureType != null;
            organization.AutoTopUpFailureType = failureType != null ? (int)failureType.Value : 0;
            organization.AutoTopUpFailureDate = failureType != null ? DateTime.UtcNow : (DateTime?)null;

            // Marking the entry Modified makes SaveChanges write every column of the row, not only
            // those detected as changed.
            DbContext.Entry(organization).State = EntityState.Modified;

            DbContext.SaveChanges();
        }
    }
}
