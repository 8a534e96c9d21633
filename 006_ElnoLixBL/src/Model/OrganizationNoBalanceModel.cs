/*
 * Organization profile with no balance field. It covers identity, address and contact details,
 * package, account type and status ids, trial period, spend for the last one and two months,
 * active user count and feature flags. Two display strings join number and name in either order.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Model
{
    public class OrganizationNoBalanceModel : BaseModel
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
        public int AccountStatusId { get; set; }
        public int? PackageId { get; set; }
        public string PackageName { get; set; }
        public virtual PackageModel Package { get; set; }
        public Guid? PictureId { get; set; }
        public int HearingTypeId { get; set; }
        public int SendPostTypeId { get; set; }
        public decimal LastTwoMonthSpent { get; set; }
        public decimal LastMonthSpent { get; set; }
        /// <summary>
        /// Nullable, so a missing change figure stays distinct from zero.
        /// </summary>
        public int? ChangePercentage { get; set; }
        public int ActiveUserCount { get; set; }
        public int AccountTypeId { get; set; }
        public bool Trial { get; set; }
        public bool IsPricingVisible { get; set; }
        public DateTime? EndTrial { get; set; }
        public DateTime? LastItemSentDate { get; set; }
        public bool IsFastTrackingEnabled { get; set; }
        /// <summary>
        /// Virtual, so a subclass may override it. Concatenation turns null parts into empty text,
        /// so number A1 and name North give "A1 - North", and a null name gives "A1 - ".
        /// </summary>
        public virtual string AccountNumberAndName => AccountNumber + " - " + Name;

        public virtual string AccountNameAndNumber => Name + " - " + AccountNumber;
    }
}
