/*
 * Holds an organization's account record: name, account number and owner, account type and status,
 * contact and registration details, the package it is on, trial state, spending figures,
 * notification times, payment and automatic top-up details, split configurations and feature
 * flags. The package is both a nullable key and a navigation property, so an organization may have
 * no package. Every figure here is a stored value; the class computes none of them.
 */
using System;
using System.Collections.Generic;

namespace ElnoLix.DL.Entities
{
    public class Organization
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string AccountNumber { get; set; }
        public string AccountOwner { get; set; }
        public int AccountTypeId { get; set; }
        public int AccountStatusId { get; set; }
        /// <summary>
        /// Named with an underscore suffix, unlike the other keys; it is a non-nullable Guid, so it
        /// cannot be left null.
        /// </summary>
        public Guid AdministratorUserProfile_Id { get; set; }
        public int? PackageId { get; set; }
        public virtual Package Package { get; set; }
        public bool Trial { get; set; }
        public DateTime? EndTrial { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool IsPricingVisible { get; set; }
        public bool? IsFastTrackingEnabled { get; set; }
        public int? IndustryTypeId { get; set; }
        public int? OrganizationTypeId { get; set; }
        public string RegistrationNumber { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string PostCode { get; set; }
        public string PhoneNumber { get; set; }
        public string WebSite { get; set; }
        /// <summary>
        /// LastMonthSpent, LastTwoMonthSpent and ChangePercentage are kept side by side;
        /// ChangePercentage is a nullable whole number, so it can be unset while the decimals
        /// always hold a value.
        /// </summary>
        public decimal LastMonthSpent { get; set; }
        public decimal LastTwoMonthSpent { get; set; }
        public int? ChangePercentage { get; set; }
        public DateTime? LastItemSentDate { get; set; }
        public DateTime? LastNotification { get; set; }
        public DateTime? LastItemNotification { get; set; }
        public decimal LastTopUpAmount { get; set; }
        public string StripeCustomerId { get; set; }
        public string PaymentMethodId { get; set; }
        public bool IsAutoTopUpEnabled { get; set; }
        public decimal AutoTopUpLowerLimit { get; set; }
        public decimal AutoTopUpUpperLimit { get; set; }
        /// <summary>
        /// The agreement date and user key record when auto top-up was accepted and by whom; both
        /// are nullable, so they stay empty until set.
        /// </summary>
        public DateTime? AutoTopUpAgreementDate { get; set; }
        public Guid? AutoTopUpAgreementUserProfileId { get; set; }
        public bool AutoTopUpFailed { get; set; }
        public int? AutoTopUpFailureType { get; set; }
        public DateTime? AutoTopUpFailureDate { get; set; }
        public virtual ICollection<SplitConfiguration> SplitConfigurations { get; set; }
        public Guid? PictureId { get; set; }
        public bool IsClearSendEnabled { get; set; }
        public int HearingTypeId { get; set; }
        public int SendPostTypeId { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
