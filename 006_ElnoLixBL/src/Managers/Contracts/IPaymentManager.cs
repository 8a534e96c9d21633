/*
 * Declares card payment operations keyed by string Stripe customer and payment method ids: card
 * setup per organization, listing, lookup, renaming and deleting payment methods, customer
 * creation, payment intents for an amount with optional card saving, cancelling intents that need
 * authentication, and auto top-up per organization.
 */
using ElnoLix.CommonModels.Models;
using ElnoLix.DL.Entities;
using System.Collections.Generic;
using System.Net.Http;

namespace ElnoLix.BL.Managers.Contracts
{
    public interface IPaymentManager
    {
        string InitiateCardSetup(int organizationId);
        PaymentMethodModel GetPaymentMethodById(string paymentMethodId);
        void DeletePaymentMethod(string id);
        IEnumerable<PaymentMethodModel> GetPaymentMethods(string stripeCustomerId);
        void CancelAuthenticationRequiredPaymentIntents(int organizationId);
        void UpdatePaymentMethod(string paymentMethodId, string friendlyName);
        string CreateCustomer(string accountNumber, string name, string administratorEmail);
        string CreatePaymentIntent(Organization organization, string userEmail, string paymentMethodId, decimal amount, bool saveCardDetails);
        PaymentIntentModel GetPaymentIntentById(string paymentIntentId);
        void TryAutoTopUp(int organizationId);
    }
}
