using ElnoLix.BL.Managers;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ElnoLix.BL.Model
{
    /// <summary>
    /// Organisation record with its contact details, package link, spending figures and trial
    /// state; the balance is fetched lazily and cached per instance.
    /// </summary>
    public class OrganizationModel : BaseModel
    {
        public string Name { get; set; }

        public virtual UserProfileModel AdministratorUserProfile { get; set; }

        public string AccountOwner { get; set; }

        public string AccountNumber { get; set; }

        public int? IndustryTypeId { get; set; }
        public int? OrganisationTypeId { get; set; }
        public string RegistrationNumber { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string PostCode { get; set; }
        public string PhoneNumber { get; set; }
        public string WebSite { get; set; }

        /// <summary>
        /// Backing field for Balance; null means the balance has not been fetched yet for this
        /// instance.
        /// </summary>
        [NotMapped]
        private decimal? _balance;

        [NotMapped]
        public decimal Balance
        {
            // The first read calls the balance service and caches the result, so later reads
            // return the same value even if the real balance changes.
            get
            {
                // We need it for doing Linq queries in the AspNetIdentity project process.
                if (!_balance.HasValue)
                {
                    BalanceManager balanceManager = new BalanceManager();
                    // Needs Id to be set; the value is fetched by organisation Id.
                    _balance = balanceManager.GetOrganisationBalance(this.Id);
                }
                return _balance.Value;
            }
        }

        public int AccountStatusId { get; set; }

        public int? PackageId { get; set; }

        public string PackageName { get; set; }

        public virtual PackageModel Package { get; set; }

        public Guid? PictureId { get; set; } //Stores the organisation logo

        public int HearingTypeId { get; set; } // Like Tv,Radio, friend, school etc.

        public int SendPostTypeId { get; set; } //How did you send post before your Elnolix registration? By Royal Mail, by phone, with a franking machine etc. We could have another table which Id refers.

        /// <summary>
        /// Spend totals held on the model so change figures can be shown without querying items
        /// again.
        /// </summary>
        public decimal LastTwoMonthSpent { get; set; }
        public decimal LastMonthSpent { get; set; }

        public int? ChangePercentage
        {
            get; set;
        }

        public int ActiveUserCount { get; set; } // Count of active users of this organization

        public int AccountTypeId { get; set; } // TEM: Test BusinessUser:  , Another is HOM : National, localBusiness

        public bool Trial { get; set; }

        public bool IsPricingVisible { get; set; }

        public DateTime? EndTrial { get; set; }

        public DateTime? LastItemSentDate { get; set; }

        public bool IsFastTrackingEnabled { get; set; }

        /// <summary>
        /// Combined label, e.g. account "A100" and name "Acme" give "A100 - Acme"; a null part
        /// shows as empty text.
        /// </summary>
        public virtual string AccountNumberAndName
        {
            get { return AccountNumber + " - " + Name; }
        }

        public bool IsClearSendEnabled { get; set; }
    }
}
