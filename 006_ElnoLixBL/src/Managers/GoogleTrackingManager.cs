/*
 * Builds Google Tag Manager snippets, which are small JavaScript strings that push one object onto
 * window.dataLayer. Each public method fills a GoogleTracking with an event name and, where
 * relevant, details of the signed-in user read from the current HTTP request. GenerateTracking
 * then wraps the key/value text that GenerateParams produces. Properties left null are omitted, so
 * each push carries only the keys its method assigned. The user comes from
 * HttpContext.Current.Items, so the page-view and login-success methods need a live request in
 * which the profile has already been stored.
 */
namespace ElnoLix.BL.Managers
{
    using AutoMapper;
    using ElnoLix.BL.Mapper;
    using ElnoLix.BL.Model;
    using ElnoLix.DL.Entities;
    using ElnoLix.Utilities.Enums;
    using System.Web;

    public static class GoogleTrackingManager
    {
        /// <summary>
        /// Shared AutoMapper instance from the wrapper, used only to turn the stored UserProfile
        /// entity into a UserProfileModel.
        /// </summary>
        private static IMapper Mapper
        {
            get { return ElnolixAutomapperWrapper.Mapper; }
        }

        public static string AllPages()
        {
            var currentUser = GetCurrentUser();

            var googleTracking = new GoogleTracking();
            // Defaults to "false" so anonymous page views still report a login status; it is set
            // to "true" below when a profile is found.
            googleTracking.LoginStatus = "false";
            if (currentUser != null)
            {
                googleTracking.LoginStatus = "true";
                googleTracking.UserProfileId = currentUser.Id.ToString();
                googleTracking.AccountNumber = currentUser.Organization.AccountNumber;
                googleTracking.PackageType = currentUser.Organization.Package.Name;
                // A stored id is cast to the enum and its description text is sent; with no id the
                // literal "N/A" is sent, so a signed-in user never lacks this key.
                googleTracking.IndustryType = currentUser.Organization.IndustryTypeId.HasValue ? ((IndustryTypes)currentUser.Organization.IndustryTypeId.Value).GetDescription() : "N/A";
                googleTracking.OrganizationType = currentUser.Organization.OrganisationTypeId.HasValue ? ((OrganisationTypes)currentUser.Organization.OrganisationTypeId.Value).GetDescription() : "N/A";
                googleTracking.OrganizationName = currentUser.Organization.Name;
            }

            return GenerateTracking(googleTracking);
        }

        public static string LoginSuccess()
        {
            var currentUser = GetCurrentUser();

            var googleTracking = new GoogleTracking();
            // No LoginStatus is set here, so this push has no 'userloginstatus' key, unlike
            // AllPages.
            googleTracking.EventType = "user-login-success";
            if (currentUser != null)
            {
                googleTracking.UserProfileId = currentUser.Id.ToString();
                googleTracking.AccountNumber = currentUser.Organization.AccountNumber;
                googleTracking.PackageType = currentUser.Organization.Package.Name;
                googleTracking.IndustryType = currentUser.Organization.IndustryTypeId.HasValue ? ((IndustryTypes)currentUser.Organization.IndustryTypeId.Value).GetDescription() : "N/A";
                googleTracking.OrganizationType = currentUser.Organization.OrganisationTypeId.HasValue ? ((OrganisationTypes)currentUser.Organization.OrganisationTypeId.Value).GetDescription() : "N/A";
                googleTracking.OrganizationName = currentUser.Organization.Name;
            }

            return GenerateTracking(googleTracking);
        }

        public static string LoginFail()
        {
            var googleTracking = new GoogleTracking();
            googleTracking.EventType = "user-login-fail";

            return GenerateTracking(googleTracking);
        }

        /// <summary>
        /// Amount and transaction id pass through as text; if either one is null, its key is
        /// dropped from the output.
        /// </summary>
        public static string TopUpSuccess(string amount, string transactionId)
        {
            var googleTracking = new GoogleTracking();
            googleTracking.EventType = "credit-topup-success";
            googleTracking.RevenueAmount = amount;
            googleTracking.TransactionId = transactionId;

            return GenerateTracking(googleTracking);
        }

        private static string GenerateTracking(GoogleTracking googleTracking)
        {
            string trackingParams = GenerateParams(googleTracking);

            // Example: LoginFail yields the params "'event': 'user-login-fail',", so the result is
            // the dataLayer init line, then "window.dataLayer.push({", then that pair, then "});",
            // each on its own CRLF-separated line.
            var gtmTemplate =
                "window.dataLayer = window.dataLayer || [];\r\n" +
                "window.dataLayer.push({\r\n" +
                trackingParams + "\r\n" +
                "});";

            return gtmTemplate;
        }

        private static string GenerateParams(GoogleTracking googleTracking)
        {
            // Keys are emitted in this fixed order, whatever order the properties were set in.
            // Every included pair ends with a comma, so the last pair does too, which JavaScript
            // object literals accept. JavaScriptStringEncode escapes quote and backslash
            // characters in each value before the value is placed between single quotes.
            var trackingParams = "";

            trackingParams += (googleTracking.LoginStatus != null)      ? "'userloginstatus': '"    + HttpUtility.JavaScriptStringEncode(googleTracking.LoginStatus)    + "'," : "";
            trackingParams += (googleTracking.UserProfileId != null)    ? "'user-id': '"            + HttpUtility.JavaScriptStringEncode(googleTracking.UserProfileId)  + "'," : "";
            trackingParams += (googleTracking.AccountNumber != null)    ? "'organisation-id': '"    + HttpUtility.JavaScriptStringEncode(googleTracking.AccountNumber)  + "'," : "";
            trackingParams += (googleTracking.PackageType != null)      ? "'memberplan_type': '"    + HttpUtility.JavaScriptStringEncode(googleTracking.PackageType )   + "'," : "";
            trackingParams += (googleTracking.NewPackageType != null)   ? "'new_memberplan_type': '" + HttpUtility.JavaScriptStringEncode(googleTracking.NewPackageType)   + "'," : "";
            trackingParams += (googleTracking.EventType != null)        ? "'event': '"              + HttpUtility.JavaScriptStringEncode(googleTracking.EventType)      + "'," : "";
            trackingParams += (googleTracking.URN != null)              ? "'urn_ref': '"            + HttpUtility.JavaScriptStringEncode(googleTracking.URN)            + "'," : "";
            trackingParams += (googleTracking.RevenueAmount != null)    ? "'revenue_amount': '"     + HttpUtility.JavaScriptStringEncode(googleTracking.RevenueAmount)  + "'," : "";
            trackingParams += (googleTracking.TransactionId != null)    ? "'transaction_id': '"     + HttpUtility.JavaScriptStringEncode(googleTracking.TransactionId)  + "'," : "";
            trackingParams += (googleTracking.FormType != null)         ? "'form_type': '"          + HttpUtility.JavaScriptStringEncode(googleTracking.FormType)       + "'," : "";
            trackingParams += (googleTracking.IndustryType != null)     ? "'industry_type': '"      + HttpUtility.JavaScriptStringEncode(googleTracking.IndustryType)   + "'," : "";
            trackingParams += (googleTracking.OrganizationType != null) ? "'organisation_type': '"  + HttpUtility.JavaScriptStringEncode(googleTracking.OrganizationType) + "'," : "";
            trackingParams += (googleTracking.OrganizationName != null) ? "'organisation_name': '"  + HttpUtility.JavaScriptStringEncode(googleTracking.OrganizationName)   + "'," : "";

            return trackingParams;
        }

        private static UserProfileModel GetCurrentUser()
        {
            // The profile must have been placed in the request's Items under "currentUserProfile"
            // earlier in the request; without it, callers treat the visitor as anonymous.
            if (HttpContext.Current.Items.Contains("currentUserProfile"))
            {
                return Mapper.Map<UserProfileModel>((UserProfile)HttpContext.Current.Items["currentUserProfile"]);
            }

            return null;
        }
    }
}
