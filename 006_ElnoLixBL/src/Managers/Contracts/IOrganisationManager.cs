/*
 * Declares organization operations: lookup by user profile id or by nullable id, reading the
 * organization's Package, updating the payment method and Stripe customer ids, auto top-up
 * settings and failure recording, topping up the account by an amount with a reason, a per-user
 * first top-up check, and a details update from an OrganizationDetailsModel.
 */
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using System;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IOrganisationManager
    {
        Organization GetOrganisationByUserProfileId(Guid userId);
        Package GetOrganisationPackage(int organizationId);
        Organization GetOrganisationById(int? organisationId);
        void UpdatePaymentMethodId(int organizationId, string autoTopUpPaymentId);
        void UpdateAutoTopUpDetails(UserProfile userProfile, bool isAutoTopUpEnabled, decimal lowerLimit, decimal upperLimit, string paymentMethodId);
        void UpdateStripeCustomerId(int organisationId, string stripeCustomerId);
        void TopUpAccountAmount(int organisationId, Guid userId, decimal amount, string reason);
        void UpdateOrganizationAutoTopupFailed(int organizationId, AutoTopUpFailureTypes? failureType);
        bool IsFirstTopUp(Guid userId);
        void UpdateOrganizationDetails(int organizationId, OrganizationDetailsModel model);
    }
}
