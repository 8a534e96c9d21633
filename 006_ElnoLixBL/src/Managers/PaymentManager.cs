/*
 * Wraps Stripe card payments for organisations: customers, saved card payment methods, setup and
 * payment intents, and an automatic top-up that charges the saved default card when the balance
 * falls below a lower limit. TryAutoTopUp checks eligibility, and AutoTopUp charges off-session
 * and credits the balance through OrganisationManager. A StripeException from the charge reaches
 * HandleStripePaymentError, which stores a failure type that IsNotEligibleForAutoTopUp reads on
 * later attempts. A success and each handled failure post a notification to the organisation's
 * administrator through NotificationManager. Intents made by AutoTopUp carry IsAutoTopUp metadata,
 * which GetAuthenticationRequiredPaymentIntents filters on.
 */
using AutoMapper;
using ElnoLix.BL.Mapper;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.CommonModels.Models;
using ElnoLix.DL.Entities;
using Stripe;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using ElnoLix.BL.Model;
using ElnoLix.Utilities.Enums;
using ElnoLix.BL.Loggers;

namespace ElnoLix.BL.Managers
{
    public class PaymentManager : BaseManager, IPaymentManager
    {
        private readonly PaymentIntentService paymentIntentService;
        private readonly CustomerService customerService;
        private readonly PaymentMethodService paymentMethodService;
        private readonly SetupIntentService setupIntentService;

        private readonly OrganisationManager organisationManager;
        private readonly BalanceManager balanceManager;
        private readonly NotificationManager notificationManager;

        private readonly NLogLogger logger;

        private readonly string StripeApiKey = System.Configuration.ConfigurationManager.AppSettings["StripeApiKey"];
        private readonly string StripeApiBase = System.Configuration.ConfigurationManager.AppSettings["StripeApiBase"];
        /// <summary>
        /// Number of days an auto top-up notification stays live. int.Parse throws while the
        /// manager is being constructed if the setting is missing or not an integer.
        /// </summary>
        private readonly int notificationDays = int.Parse(System.Configuration.ConfigurationManager.AppSettings["NotificationDays"]);

        /// <summary>
        /// Each instance creates its own Stripe service objects and helper managers; the Stripe
        /// services use the process-wide settings assigned below.
        /// </summary>
        public PaymentManager()
        {
            paymentIntentService = new PaymentIntentService();
            customerService = new CustomerService();
            paymentMethodService = new PaymentMethodService();
            setupIntentService = new SetupIntentService();

            organisationManager = new OrganisationManager();
            balanceManager = new BalanceManager();
            notificationManager = new NotificationManager();

            logger = new NLogLogger("payment-manager");

            // StripeConfiguration.ApiKey is process-wide, so each new PaymentManager sets the key
            // for all Stripe calls, and the API's address where the StripeApiBase setting names one.
            StripeConfiguration.ApiKey = StripeApiKey;
            StripeConfiguration.StripeClient = new StripeClient(StripeApiKey, apiBase: StripeApiBase);
        }

        public PaymentMethodModel GetPaymentMethodById(string paymentMethodId)
        {
            // A blank id returns null without calling Stripe.
            if (string.IsNullOrWhiteSpace(paymentMethodId)) return null;
            var stripePaymentMethod = paymentMethodService.Get(paymentMethodId);

            return Mapper.GetMappedObject<PaymentMethod, PaymentMethodModel>(stripePaymentMethod);
        }

        /// <summary>
        /// Lists up to 100 of the customer's card payment methods, oldest first, and makes sure the
        /// organisation's stored default points at one of them. Any change to the default is
        /// written back through OrganisationManager.
        /// </summary>
        public IEnumerable<PaymentMethodModel> GetPaymentMethods(string stripeCustomerId)
        {
            if (string.IsNullOrWhiteSpace(stripeCustomerId)) return new List<PaymentMethodModel>();

            var options = new PaymentMethodListOptions
            {
                Customer = stripeCustomerId,
                Type = "card",
                Limit = 100
            };


            // Need to have object in a var first as causes problems when passed directly into the automapper as the automapper then tries
            // treat it as an IEnumerable which are then counted as collection items in the result
            var paymenthMethods = paymentMethodService.List(options).OrderBy(x => x.Created);

            // if current organisation's default method id has not been added
            // default to the first added card
            var organisation = organisationManager.GetAllActiveOrganisations().FirstOrDefault(x => x.StripeCustomerId == stripeCustomerId);
            if (organisation != null && string.IsNullOrWhiteSpace(organisation.PaymentMethodId))
            {
                // The oldest card becomes the default; when there are no cards, this stores null.
                var newPaymentMethodId = paymenthMethods.FirstOrDefault()?.Id;
                organisationManager.UpdatePaymentMethodId(organisation.Id, newPaymentMethodId);

                organisation.PaymentMethodId = newPaymentMethodId;
            }

            var paymentMethods = paymenthMethods.To<IEnumerable<PaymentMethodModel>>(); // can't really extend the automapper
            // IsDefault is set only on the listed method whose Id equals the organisation's
            // PaymentMethodId.
            var defaultPaymentMethod = paymentMethods.FirstOrDefault(x => x.Id == organisation.PaymentMethodId);

            // if payment method has been deleted via stripe, remove the reference to it in organisation table
            if (defaultPaymentMethod != null)
            {
                defaultPaymentMethod.IsDefault = true;
            }
            else
            {
                // Also reached when there are no cards, so the stored default stays cleared in
                // that case.
                organisationManager.UpdatePaymentMethodId(organisation.Id, null);
                organisation.PaymentMethodId = null;
            }

            return paymentMethods;
        }

        /// <summary>
        /// Creates a Stripe customer whose Name is the account number and whose Description
        /// combines both values; name N and account A1 give "N (A1)". The returned id is what the
        /// organisation stores as StripeCustomerId.
        /// </summary>
        public string CreateCustomer(string accountNumber, string name, string administratorEmail)
        {
            var customerOptions = new CustomerCreateOptions
            {
                Email = administratorEmail,
                Name = accountNumber,
                Description = $"{name} ({accountNumber})"
            };

            var customer = customerService.Create(customerOptions);

            return customer.Id;
        }

        /// <summary>
        /// Builds a one-off GBP intent that the client confirms with the returned client secret. A
        /// blank payment method id is sent as null, and saveCardDetails keeps the card for later
        /// off-session charges such as AutoTopUp.
        /// </summary>
        public string CreatePaymentIntent(Organization organization, string userEmail, string paymentMethodId, decimal amount, bool saveCardDetails)
        {
            // Convert.ToInt32 rounds the pence to the nearest integer, with midpoints going to
            // even, so 12.345 becomes 1234. Amounts above about 21.4 million pounds overflow.
            var paymentIntentOptions = new PaymentIntentCreateOptions
            {
                PaymentMethod = !string.IsNullOrWhiteSpace(paymentMethodId) ? paymentMethodId : null,
                Amount = Convert.ToInt32(amount * 100), // Stripe uses minor units
                Currency = "gbp",
                ReceiptEmail = userEmail,
                Description = $"Customer: {organization.Name} ({organization.AccountNumber}); Amount: {amount:0.00}",
                Customer = organization.StripeCustomerId,
                SetupFutureUsage = saveCardDetails ? "off_session" : null
            };

            var paymentIntent = paymentIntentService.Create(paymentIntentOptions);

            return paymentIntent.ClientSecret;
        }

        /// <summary>
        /// Stores the friendly name as metadata on the Stripe payment method; nothing is written to
        /// the database.
        /// </summary>
        public void UpdatePaymentMethod(string paymentMethodId, string friendlyName)
        {
            var options = new PaymentMethodUpdateOptions
            {
                Metadata = new Dictionary<string, string>
                {
                    { "FriendlyName", friendlyName }
                }
            };

            paymentMethodService.Update(paymentMethodId, options);
        }

        /// <summary>
        /// Detaching removes the card from the customer. If it was the organisation's default, the
        /// next GetPaymentMethods call finds no match and clears the stored id, and the call after
        /// that picks the oldest remaining card.
        /// </summary>
        public void DeletePaymentMethod(string id)
        {
            var options = new PaymentMethodDetachOptions { };

            paymentMethodService.Detach(id, options);
        }

        public PaymentIntentModel GetPaymentIntentById(string paymentIntentId)
        {
            if (string.IsNullOrWhiteSpace(paymentIntentId)) return null;
            var stripePaymentIntent = paymentIntentService.Get(paymentIntentId);

            return Mapper.GetMappedObject<PaymentIntent, PaymentIntentModel>(stripePaymentIntent);
        }

        /// <summary>
        /// Entry point for automatic top-ups. It loads the organisation fresh, stops when the
        /// organisation is ineligible, and turns a positive amount charged by AutoTopUp into a
        /// success notification.
        /// </summary>
        public void TryAutoTopUp(int organizationId)
        {
            var organization = DbContext.Organizations.Find(organizationId);
            // Find can return an entity this context already tracks, so Reload reads the current
            // limits and failure fields from the database before the eligibility check.
            DbContext.Entry(organization).Reload();

            if (IsNotEligibleForAutoTopUp(organization)) return;

            try
            {
                var topupAmount = AutoTopUp(organization);
                // Zero means AutoTopUp found the organisation ineligible on its own check and
                // charged nothing.
                if (topupAmount > 0m)
                {
                    // success notification
                    var notification = new NotificationModel
                    {
                        CreatedDate = DateTime.UtcNow,
                        Title = "Auto top up success",
                        Description = $"Automatic Top Up has been successful on your account and your balance has been restored back to £{organization.AutoTopUpUpperLimit:0.00}.",
                        Dismissable = true,
                        NotificationTypeId = (int)NotificationTypes.Success,
                        StartDate = DateTime.UtcNow,
                        ExpiryDate = DateTime.UtcNow.AddDays(notificationDays),
                        OrganizationId = organization.Id,
                        UserProfileId = organization.AdministratorUserProfile_Id
                    };

                    // Setting both OrganizationId and UserProfileId makes GetAllNotifications show
                    // this only to the administrator, within this organisation.
                    notificationManager.Addnotification(notification);
                }
            }
            catch (StripeException ex)
            {
                // Only Stripe errors are caught here. AutoTopUp has already logged and rethrown
                // them, and any other exception reaches the caller.
                HandleStripePaymentError(organizationId, ex);
            }
        }

        /// <summary>
        /// Returns a setup intent client secret for saving a card, first creating and storing a
        /// Stripe customer if the organisation has none. off_session usage lets AutoTopUp charge
        /// the saved card later without the customer present.
        /// </summary>
        public string InitiateCardSetup(int organizationId)
        {
            var organization = organisationManager.GetOrganisationById(organizationId);
            if (organization == null)
            {
                var message = "Organization does not exist or stripe customer has not been set up";
                var exception = new InvalidOperationException(message);

                // The error is logged before it is thrown, so it is recorded whatever the caller
                // does with it.
                logger.LogError("Error setting up card payment", exception);

                throw exception;
            }

            if (string.IsNullOrWhiteSpace(organization.StripeCustomerId))
            {
                var administratorUserProfile = DbContext.UserProfiles.Find(organization.AdministratorUserProfile_Id);

                var customerId = CreateCustomer(organization.AccountNumber, organization.Name, administratorUserProfile.Email);

                // The local object is updated as well, so the setup intent below uses the new
                // customer id.
                organization.StripeCustomerId = customerId;
                organisationManager.UpdateStripeCustomerId(organization.Id, customerId);
            }

            var setupIntentOptions = new SetupIntentCreateOptions
            {
                Customer = organization.StripeCustomerId,
                Usage = "off_session"
            };
            var intent = setupIntentService.Create(setupIntentOptions);

            return intent.ClientSecret;
        }

        /// <summary>
        /// Cancels each auto top-up intent still waiting for confirmation or a payment method. It
        /// then passes null as the failure type, unlike the typed failures that
        /// HandleStripePaymentError records.
        /// </summary>
        public void CancelAuthenticationRequiredPaymentIntents(int organizationId)
        {
            var paymentIntents = GetAuthenticationRequiredPaymentIntents(organizationId);
            foreach (var intent in paymentIntents)
            {
                paymentIntentService.Cancel(intent.Id);
            }

            organisationManager.UpdateOrganizationAutoTopupFailed(organizationId, null);
        }

        /// <summary>
        /// Stripe returns at most limit intents before the filter runs, so with the default of 20,
        /// fewer than 20 may come back. Only intents marked IsAutoTopUp "true", as AutoTopUp marks
        /// them, pass the filter.
        /// </summary>
        public IEnumerable<PaymentIntentModel> GetAuthenticationRequiredPaymentIntents(int organizationId, int limit = 20)
        {
            var organization = organisationManager.GetOrganisationById(organizationId);
            // An organisation without a Stripe customer has no intents to list.
            if (string.IsNullOrWhiteSpace(organization.StripeCustomerId)) return new List<PaymentIntentModel>();

            var options = new PaymentIntentListOptions
            {
                Customer = organization.StripeCustomerId,
                Limit = limit // Icludes canceled
            };

            var result = paymentIntentService.List(options)
                                            .Where(x => x.Status == "requires_confirmation" || x.Status == "requires_payment_method")
                                            .Where(x => x.Metadata.ContainsKey("IsAutoTopUp") && x.Metadata["IsAutoTopUp"] == "true");

            return result.To<IEnumerable<PaymentIntentModel>>(); // can't really extend the automapper
        }

        /// <summary>
        /// Sorts the Stripe error by its type into a stored failure type and a warning notification
        /// for the administrator. The failure type decides how IsNotEligibleForAutoTopUp treats
        /// later attempts.
        /// </summary>
        private void HandleStripePaymentError(int organizationId, StripeException ex)
        {
            var organization = organisationManager.GetOrganisationById(organizationId);
            // The balance is read once and quoted in whichever message is posted.
            var currentBalance = balanceManager.GetOrganisationBalance(organizationId);

            NotificationModel notification = null;
            switch (ex.StripeError.Type)
            {
                // Authentication and card errors both become AuthenticationRequired, which
                // IsNotEligibleForAutoTopUp treats as blocking with no time limit while
                // AutoTopUpFailed is set.
                case "authentication_error":
                case "card_error":
                    organisationManager.UpdateOrganizationAutoTopupFailed(organizationId, AutoTopUpFailureTypes.AuthenticationRequired);

                    // authentication required
                    notification = new NotificationModel
                    {
                        CreatedDate = DateTime.UtcNow,
                        Title = "Auto top up failed",
                        Description = $"We tried charging your default card but it hasn't worked as further authentication is required. Please go to Top up to complete the payment. Your balance is currently £{currentBalance:0.00}.",
                        Dismissable = true,
                        NotificationTypeId = (int)NotificationTypes.Warning,
                        StartDate = DateTime.UtcNow,
                        ExpiryDate = DateTime.UtcNow.AddDays(notificationDays),
                        OrganizationId = organizationId,
                        UserProfileId = organization.AdministratorUserProfile_Id
                    };

                    notificationManager.Addnotification(notification);

                    break;
                // InsufficientFunds blocks only while the failure date is under 24 hours old,
                // which matches the retry promised in the message.
                case "insufficient_funds":
                    organisationManager.UpdateOrganizationAutoTopupFailed(organizationId, AutoTopUpFailureTypes.InsufficientFunds);

                    // insufficient funds
                    notification = new NotificationModel
                    {
                        CreatedDate = DateTime.UtcNow,
                        Title = "Auto top up failed",
                        Description = $"We tried charging your default card but it hasn't worked due to insufficient balance. We will try again in 24 hours or you can make a manual top up using a different card. Your balance is currently £{currentBalance:0.00}.",
                        Dismissable = true,
                        NotificationTypeId = (int)NotificationTypes.Warning,
                        StartDate = DateTime.UtcNow,
                        ExpiryDate = DateTime.UtcNow.AddDays(notificationDays),
                        OrganizationId = organization.Id,
                        UserProfileId = organization.AdministratorUserProfile_Id
                    };

                    notificationManager.Addnotification(notification);

                    break;
                default:
                    // Unknown is also retried after 24 hours, on the same rule as insufficient
                    // funds.
                    organisationManager.UpdateOrganizationAutoTopupFailed(organizationId, AutoTopUpFailureTypes.Unknown);

                    // other error
                    notification = new NotificationModel
                    {
                        CreatedDate = DateTime.UtcNow,
                        Title = "Auto top up failed",
                        Description = $"Something went wrong with your Automatic Top Up. We tried charging your default card but it hasn't worked. Contact Support for more information. Your balance is currently £{currentBalance:0.00}.",
                        Dismissable = true,
                        NotificationTypeId = (int)NotificationTypes.Warning,
                        StartDate = DateTime.UtcNow,
                        ExpiryDate = DateTime.UtcNow.AddDays(notificationDays),
                        OrganizationId = organization.Id,
                        UserProfileId = organization.AdministratorUserProfile_Id
                    };

                    notificationManager.Addnotification(notification);

                    break;
            }
        }

        /// <summary>
        /// Top up the organization balance to the upper limit
        /// </summary>
        /// <returns>The topup amount</returns>
        private decimal AutoTopUp(Organization organisation)
        {
            // The eligibility check runs again and reads the balance anew; returning 0 tells
            // TryAutoTopUp to post no notification.
            if (IsNotEligibleForAutoTopUp(organisation)) return 0m;

            try
            {
                var currentBalance = balanceManager.GetOrganisationBalance(organisation.Id);
                // The charge restores the balance to the upper limit. With an upper limit of
                // 100.00 and a balance of 12.34, this is 87.66, sent as 8766 pence.
                var topupToUpperLimitAmount = organisation.AutoTopUpUpperLimit - currentBalance;

                var description = $"Auto top up; Customer: {organisation.Name} ({organisation.AccountNumber}); Amount: {topupToUpperLimitAmount:0.00}";

                // Confirm and OffSession charge the saved default card at once without the
                // customer present, and a failed charge surfaces as a StripeException. The
                // IsAutoTopUp metadata lets GetAuthenticationRequiredPaymentIntents find these
                // intents later.
                var paymentIntentOptions = new PaymentIntentCreateOptions
                {
                    Amount = Convert.ToInt32(topupToUpperLimitAmount * 100), // Stripe uses minor units (pence)
                    Currency = "gbp",
                    Customer = organisation.StripeCustomerId,
                    PaymentMethod = organisation.PaymentMethodId,
                    Description = description,
                    Confirm = true,
                    OffSession = true,
                    Metadata = new Dictionary<string, string> { { "IsAutoTopUp", "true" } }
                };

                paymentIntentService.Create(paymentIntentOptions);

                // The balance is credited only after Create returns, so a charge that throws
                // credits nothing.
                organisationManager.TopUpAccountAmount(organisation.Id, organisation.AdministratorUserProfile_Id, topupToUpperLimitAmount, description);

                return topupToUpperLimitAmount;
            }
            catch(StripeException ex)
            {
                logger.LogError("Error on auto top up. Account number: " + organisation.AccountNumber, ex);

                // Rethrown so TryAutoTopUp can record the failure type and notify the
                // administrator.
                throw;
            }
        }

        /// <summary>
        /// Returns true when no automatic top-up should run.
        /// </summary>
        private bool IsNotEligibleForAutoTopUp(Organization organization)
        {
            // A balance equal to AutoTopUpLowerLimit already blocks, since only a balance below it
            // passes. For the time rule, a funds or unknown failure 23 hours ago still blocks,
            // while one 25 hours ago does not. && binds tighter than ||, so the AutoTopUpFailed
            // clause acts as a single term.
            var balance = balanceManager.GetOrganisationBalance(organization.Id);

            // Blocked when disabled, when the balance is not below the lower limit, when failed
            // with AuthenticationRequired at any time, or when failed for funds or other reasons
            // under 24 hours ago.
            return !organization.IsAutoTopUpEnabled || // not enabled
                    balance >= organization.AutoTopUpLowerLimit || // balance alright
                    organization.AutoTopUpFailed && ( // auto top up failed...
                        organization.AutoTopUpFailureType == (int)AutoTopUpFailureTypes.AuthenticationRequired || // ...because auth required/...
                        ((organization.AutoTopUpFailureType == (int)AutoTopUpFailureTypes.InsufficientFunds || // ...insufficient fund/...
                        organization.AutoTopUpFailureType == (int)AutoTopUpFailureTypes.Unknown) && // or other error...
                        organization.AutoTopUpFailureDate > DateTime.UtcNow.AddDays(-1)) // and still within the 24 hours, don't do anything
                    );
        }
    }
}
