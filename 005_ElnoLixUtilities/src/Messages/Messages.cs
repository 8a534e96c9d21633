/*
 * Keeps the application's fixed texts in one static class, split into nested classes by use: email
 * subjects, labels and folder or file names, document validation errors, and user-facing errors.
 * Most entries are const, so their text is compiled into each calling assembly, and a change here
 * reaches a caller only when that caller is rebuilt. The Email texts and RecalledItemLink are
 * static readonly and are read at run time, and RecalledItemLink alone comes from configuration.
 * Entries containing {0} or {1} are composite format strings that need that many arguments.
 */
using System;
using static System.Net.Mime.MediaTypeNames;

namespace ElnoLix.Utilities.Messages
{
    public static class Messages
    {
        /// <summary>
        /// These are static readonly rather than const, so they cannot be used as case labels or
        /// attribute arguments; each $ prefix has no effect because none of these strings has a
        /// placeholder.
        /// </summary>
        public static class Email
        {
            public static readonly string RegistrationConfirmation = $"Elnolix Registration Confirmation";
            public static readonly string InvitationSubject = $"Welcome to Elnolix";
            public static readonly string ResetPassword = $"Elnolix Reset Password";
            public static readonly string PasswordChangeConfirmation = "Elnolix Password changed";
            public static readonly string LowCredit = $"Elnolix Credit Low";
            public static readonly string OpusUnavailable = $"FTP server is unavailable";
            public static readonly string RegistrationUncompleted = $"Started registration but not progressed";
        }

        /// <summary>
        /// Mixes labels, prompts, reason texts and folder or file names; folder values are either
        /// "~/" prefixed or bare relative names, and code that joins them must expect that form.
        /// </summary>
        public static class Info
        {
            public const string SelectPostType = "Typically, I use...";
            public const string HearingType = "I found Elnolix via...";
            public const string IndustryType = "My organisation is involved in...";
            public const string DeleteSelectedButton = "Delete selected";
            public const string EditSelectedButton = "Edit selected";
            public const string ProfileImegaFolder = "~/ProfileImages";
            /// <summary>
            /// DocumentRuleFolder and DocumentRuleFolderShort name the same folder, with and
            /// without the "~/" prefix, so renaming one means renaming the other.
            /// </summary>
            public const string DocumentRuleFolder = "~/DocumentRuleFiles";
            public const string DocumentRuleFolderShort = "DocumentRuleFiles";
            public const string CustomAttachmentsFolder = "CustomAttachments";
            /// <summary>
            /// Batch and prenote templates share the "Content" folder, so changing either constant
            /// on its own puts them in different folders.
            /// </summary>
            public const string BatchTemplateFolder = "Content";
            public const string PrenoteTemplateFolder = "Content";
            public const string PrenoteTemplateFileName = "prenote-template.xlsx";
            public const string PrenoteFileName = "24hr Notification Form.xlsx";
            public const string PrenoteSheetName = "Whistl UK Notification";
            public const string WhistlFolder = "Whistl";
            public const string WhistlConfig = "whistl_config.json";
            public const string BillingFolder = "BillingReports";
            /// <summary>
            /// The report folders are relative two-segment paths that use "/" separators under a
            /// shared "Reports" parent.
            /// </summary>
            public const string TransactionReportFolder = "Reports/TransactionReports";
            public const string DailyPostItemReportFolder = "Reports/PostItemReports";
            public const string RecieveSplitReportFolder = "Reports/RecieveSplitReports";
            public const string DocumentRuleAttachmentFolder = "~/DocumentRuleAttachments";
            public const string ElnolixWebSite = "http://www.elnolix.co.uk";
            public const string Recall = "Recall";
            public const string RecallBtnCancelValue = "Cancel";
            public const string RecallBtnDeleteValue = "Recall";
            public const string RejectItemReason = "Rejected by user";
            /// <summary>
            /// The 30 days exists only in this text, and no value in this file is tied to it, so a
            /// changed period needs this wording changed by hand.
            /// </summary>
            public const string RejectItemsByServiceReason = "More then 30 days in for approval status";
            public const string RejectItemAbandonedReason = "Preview Approval Abandoned";
            public const string SplitSubmissionFailedReason = "Split failed";
            public const string NoPdfOrRecipient = "--";
            public const string PasswordProtected = "PDF is password protected";
            public const string PdfRecalled = "[recalled]";
            public const string PdfArchived = "[archived]";

            /// <summary>
            /// Display words for the options coded in OpusDocumentTypes: Colour and Black match C
            /// and M, and Single-sided and Double-sided match S and D.
            /// </summary>
            public const string ColorfulText = "Colour";
            public const string MonoText = "Black";
            public const string SimplexText = "Single-sided";
            public const string DuplexText = "Double-sided";
            public const string No = "No";
            public const string Yes = "Yes";
            public const string ALL = "ALL";

            public const string NotNamedYet = "Not named yet";

            public const string PleaseSelect = "Please Select";

            public const string NotificationInsufficientFundsTitle = "Insufficient funds";
            public const string NotificationInInsufficientFundsDescription = "There are insufficient funds to process your order. Please top up";

            /// <summary>
            /// Loaded from the RecalledItemLink appSetting once, when Info's static fields are
            /// initialised and at the latest on first access; it is null if the key is absent, and
            /// later configuration edits are not seen. Reading Info's const members does not
            /// trigger this, since they are compiled into the caller.
            /// </summary>
            public static readonly string RecalledItemLink = System.Configuration.ConfigurationManager.AppSettings["RecalledItemLink"];

            /// <summary>
            /// Working folder names for the zip, extract and download steps; each is a bare name
            /// with no path separator.
            /// </summary>
            public const string ZippingFolderName = "Zipping";
            public const string ExtractingFolderName = "Extracting";
            public const string DownloadFolderName = "Downloading";

            /// <summary>
            /// The Opus log folder plus the inbound and outbound directory names, in lower case,
            /// which matters wherever names are compared case-sensitively.
            /// </summary>
            public const string OpusLogsFolder = "OpusLogs";
            public const string OpusInboundDirectory = "inbound";
            public const string OpusOutboundDirectory = "outbound";

            /// <summary>
            /// Pairs a readable reason with the short "!!" marker whose name ties it to stored
            /// data; values already stored keep the marker that was current when they were written.
            /// </summary>
            public const string DataMaskedMessage = "Retention period deletion";
            public const string DataMaskedDBString = "!!";
            public const string EmailExpiredText = "Expired";
        }

        /// <summary>
        /// Document validation messages; those with placeholders are composite format strings.
        /// </summary>
        public static class AppErrors
        {
            public const string DimensionViolation = "The document contains incorrectly sized pages. Please resize to A4";
            public const string InvalidAddress = "The document has invalid address";
            /// <summary>
            /// Takes two arguments, maximum first and then current: string.Format(MaxPageCount, 10,
            /// 12) gives "...maximum allowed number (10). Current number of pages: 12."
            /// </summary>
            public const string MaxPageCount = "The document has more pages than the maximum allowed number ({0}). Current number of pages: {1}.";
            public const string CanNotSplit = "The document pages cannot split by {0}.";
        }

        /// <summary>
        /// Several of these are format strings with {0}; they must be passed through string.Format
        /// before display, or the braces show literally.
        /// </summary>
        public static class Errors
        {
            /// <summary>
            /// Holds HTML with {0} inside the href attribute, so it renders as a link only where it
            /// is shown without HTML encoding, and the argument goes into the markup as given.
            /// </summary>
            public const string HubLoginRestricted = "This version of the portal is not available anymore. Please check out the new Elnolix portal at <a href='{0}' target='_self'>Elnolix</a>";
            public const string InvalidLogin = "Oops, check your email and password";
            public const string InvalidEmail = "Invalid email!";
            /// <summary>
            /// One message for each captcha failure case: missing or invalid secret, missing or
            /// invalid input, and a general retry message.
            /// </summary>
            public const string CaptchaMessageMissingSecret = "The secret parameter is missing.";
            public const string CaptchaMessageInvalidSecret = "The secret parameter is invalid or malformed.";
            public const string CaptchaMessageMissingInput = "Check the box so we know you're a real person.";
            public const string CaptchaMessageInvalidInput = "The captcha input is invalid or malformed.";
            public const string CaptchaMessageError = "Error occurred. Please try again";
            public const string MissingAccountInfo = "Missing Account Information";
            public const string ConfirmEmail = "You need to confirm your email.";
            public const string AccountDeactivated = "Your account has been deactivated";
            public const string AccountDeleted = "Your account has been deleted";
            public const string AccountSuspended = "Your account has been suspended, Please contact support.";
            public const string NoOrganisationAttached = "No organisation attached";
            public const string RequiredTermAndCond = "In order to use our services, you must agree to Elnolix' Terms of Service.";
            public const string RequiredField = "You can't leave this blank.";
            public const string RequiredPairColour = "Your user should be able to send letters in either colour or black.";
            public const string RequiredPairClass = "Your user should be able to send letters in at lease one postage class.";
            public const string UncompatiblePair = "A user cannot be both a Super user and an Adminstrator, please select one role only";
            public const string PasswordContainsName = "Your password is too obvious. It contains your name or username.";
            public const string PasswordRequiredCharacters = "Oops! Your password must contain at least one UPPER case letter, one lower case letter and a number or symbol.";
            public const string PasswordInvalid = "Invalid password";
            public const string ProcessFailed = "The process failed";
            /// <summary>
            /// The £10 here and the 100MB in InvalidFileSize are only text; nothing in this file
            /// ties them to a checked limit.
            /// </summary>
            public const string MinimumAmount = "The value must be a minimum of £10";
            /// <summary>
            /// {0} is the package's user limit, so 5 gives "...only allows up to 5 users."
            /// </summary>
            public const string MaximunNumberOfUsersReached = "Your Elnolix package only allows up to {0} users. To activate this user, another user must be deactivated, or contact Elnolix Support to discuss upgrading your package.";
            public const string CannotDeactivateYourselfAccountAdmin = "Account admins cannot deactivate their own account. Please contact support if you need assistance.";
            public const string InvalidPermissions = "Permissions don't correspond to the company's package";
            public const string HolidayFormat = "Please enter date in DD/MM format";

            /// <summary>
            /// {0} is a user count in the first two, the post tray days held in ArchiveLengthError,
            /// and the allowed maximum in PostTrayMaxDaysHeldError.
            /// </summary>
            public const string MaxNumberOfUsersOnAccountLevelCount = "One or more accounts on this package already have {0} users, choose a number equal to this or higher.";
            public const string MaxNumberOfUsersOnAccountCount = "this account on this package already have {0} users, choose a number equal to this or higher.";
            public const string ArchiveLengthError = "the archive length cannot be equal or less than post tray max days held({0} day/s).";
            public const string PostTrayMaxDaysHeldError = "there is package with archive length less than written value, maximum value is {0}.";

            public const string General = "Oops! Something went wrong with this item. Please contact Support for more details";
            public const string EmptyAddressBox = "An address cannot be found in the correct area";
            public const string AddressLines = "Invalid number of address lines";
            public const string InternationalPostage = "International postage not allowed";
            public const string InvalidFileFormat = "This postbox is a merge Postbox and accepts only XLS/XLSX/CSV/XML documents";
            public const string InvalidXml = "The uploaded file is not a valid XML file. Please check its contents and try again.";
            public const string InvalidExcelFile = "The uploaded file is not a valid XLS/XLSX/CSV file. Please check its contents and try again.";
            public const string ExcelFilePasswordProtected = "The file is password protected.Please check its contents and try again.";
            public const string EmptyFile = "The uploaded file is empty. Please check its contents and try again.";
            public const string InvalidFileSize = "Invalid file size. Please upload files smaller than 100MB.";
            /// <summary>
            /// {0} is the latest allowed time, shown inside the parentheses.
            /// </summary>
            public const string CustomCutOffTimeError = "Custom cut off time cannot be later than ({0}).";
            public const string ItemStuckInProgress = "The document can not be processed. Please contact Support for more details!";
            public const string SubmissionNotConfirmedByClient = "The document can not be processed. Required client confirmation is missing.";
            public const string WebhookNotFound = "There is no Webhook associated with your organization.";
            public const string WebhookAlreadyExists = "A Webhook associated with your organization already exists.";
            public const string LockedAccount = "Your account is temporarily locked. Please contact support.";
            public const string VerifyEmail = "Please verify your email.";
            /// <summary>
            /// These texts state the cut-off order Early, then Mid, then Late, then Fasttrack, with
            /// Custom not later than Late; Fasttrack has no member in CutOffTimeTypes.
            /// </summary>
            public const string LateCuttOffLater = "Late Cut Off time must be later than both Mid and Early Cut Off times";
            public const string MidCuttOffLater = "Mid Cut Off time must be later than Early Cut Off time and earlier thаn Late Cut Off";
            public const string FasttrackCuttOffLater = "Fastrack Cut Off time must be later than Late Cut Off time";
            public const string CustomCuttOffLater = "Custom cut off time is set later than the selected Late cut off time for the following account(s)";
            public const string RequiredSSOLogin = "The organisation associated with this email has disabled password logins. Please go back and use the Single Sign On functionality for logging in";
            public const string SSOGroupNotAllowed = "It seems like the user associated with this email does not have Elnolix access. Please contact your administrator for access rights.";
            public const string InvalidLoginSSO = "Invalid login credentials";
            public const string UnknownError = "An unknown error occurred. Please try again.";
            public const string DuplicateItemUploaded = "We think this item is a duplicate because a file with the same filename has been uploaded today. Please check Post Tray to make sure your items were received. If you need to re-submit, please change the filename before doing so.";

            /// <summary>
            /// Verbatim strings with curly quotes around {0}, the section name; the @ prefix
            /// changes nothing here because the strings contain no backslashes.
            /// </summary>
            public const string InvalidFileMissingEmailSection = @"A section with the name “{0}” was not found. Please amend the data file and try again.";
            public const string InvalidFileMultipleEmailSection = @"More than one section with the name “{0}” found.Please amend the data file to have only one and try again.";
            public const string InvalidFileNoValidEmails = @"No valid email addresses were found in the “{0}” section. Please amend the data file and try again.";
            /// <summary>
            /// Each takes three placeholders, filled in the order shown: target, method and post
            /// data for the API call, and address, folder and callback for the download.
            /// </summary>
            public const string ApiCallerErrorMessage = @"Something went wrong when try to call {0}, method: {1}, post data: {2}";
            public const string DownloadFileErrorMessage = @"Something went wrong when trying to download file - address: {0}, folder: {1}, callback: {2}";
        }
    }
}
