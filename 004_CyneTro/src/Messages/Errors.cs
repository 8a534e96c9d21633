/*
 * Collects user-facing and log message texts as named strings. Most are plain text. The ones with
 * {0}, {1} or {2} are composite format strings for string.Format, so the number and order of
 * arguments must match their placeholders. Nearly all are const, so their values are copied at
 * compile time into any assembly that uses them.
 */
namespace CyneTro.Messages
{
    public static class Errors
    {
        public const string ServiceUnavaible = "The app cannot connot connect to the server. Please try later.";
        public const string InvalidLogin = "Oops, check your email and password.";
        public const string InvalidLoginSSO = "Invalid login credentials";
        public const string RequiredLoginField = "Please, enter your username and password.";
        public const string InactiveUserLogin = "Your account has been deactivated. Please contact your superuser for further details.";
        public const string DeletedUserLogin = "This account has been deleted. Please contact Elnolix Support for assistance.";
        public const string SuspendedUserLogin = "Your account has been suspended by a Elnolix Administrator. Please contact Elnolix support for further details.";
        public const string PremissionChanged = "Your account privileges no longer support this postbox’s preferences. Please contact your superuser for further details.";
        public const string UnConfirmedEmailLogin = "You need to confirm your email.";

        public const string InAcitveAccountError = "It seems that your account has been made inactive. If this is unexpected, please contact your Elnolix Superuser or Account Administrator.";

        public const string TokenWriteError = "The application does not have permissions to save token data.";

        public const string DirectoryExist = "That path exists already.";
        public const string DirectoryNotExist = "That directory doesnt exists.";
        /// <summary>
        /// Takes one argument, the failure text, in {0}.
        /// </summary>
        public const string DirExceptionHeppend = "The process failed: {0}";
        public const string ReservedNames = "This is system's reserved name you cannot use it.";
        /// <summary>
        /// Joining two const strings with + still gives a constant. The listed characters are
        /// backslash, slash, colon, question mark, double quote, less-than, greater-than and pipe,
        /// the same set as TagCharacters.
        /// </summary>
        public const string InValidCharactersNames = "The name cannot contains any of following characters: " + "\\/:?\"<>|";
        /// <summary>
        /// Takes two arguments: the directory path, then the failure text.
        /// </summary>
        public const string DirExceptionErrorMessage = "The process failed for dir path {0}: {1}";
        /// <summary>
        /// Takes three arguments in order: source path, destination path, then the failure text.
        /// </summary>
        public const string DirExceptionExErrorMessage = "The process failed for source path {0} and destination path {1}: {2}";
        public const string WorkflowNameRequaired = "You can't leave the Postbox name blank.";
        public const string WorkflowExist = "The workflow exists already.";
        /// <summary>
        /// {0} appears twice, so one argument fills both places: with 10 the text reads "is 10.
        /// Please enter a number between 1-10."
        /// </summary>
        public const string SplitSimplexNumber = "The maximum number of pages per document is {0}. Please enter a number between 1-{0}.";
        public const string SplitDuplexNumber = "The maximum number of pages per document is {0}. Please enter a number between 1-{0}.";

        public const string InvalidPostBox = "Unfortunately your account permissions prevent you from posting with these preferences. If this is unexpected please contact your Elnolix Superuser or Account Administrator.";
        public const string TagCharacters = "The unique id cannot contains any of following characters: " + "\\/:?\"<>|";
        /// <summary>
        /// Starts with a space that stays in the formatted text, and {0} takes the size limit.
        /// </summary>
        public const string FileSizeErrorMessage = " Error: file over {0}.";
        public const string PageDimensionViolation = "One or more pages are incorrectly sized.  Adjust your documents to A4 size (210mm x 297mm).";
        public const string DocumentTypeViolation = "This document is not an accepted format. Try converting to pdf, doc or docx.";
        public const string DocumentIsNotAccepted = "Document is not accpeted, only docx and.";
        public const string WorkflowNotExist = "this workflow doest exist!";
        public const string CorruptedFileError = "PDF header signature not found.";
        public const string ALLneedProfileHasNotCreated = "All needed Profile has not created";
        public const string ProfileDoesNotExist = "Profile Does Not Exist";
        /// <summary>
        /// Unlike its neighbours this is a static field, not a const. It is read at run time, it
        /// can be reassigned, and it cannot appear where a constant is required, such as a case
        /// label or an attribute argument.
        /// </summary>
        public static string InvalidFileFormat = " Error: invalid file type";
        public const string NoInternetConnection = "There is no internet connection";
        public const string ServerNotAvailable = "The server is not available. Please contact Elnolix Support for assistance.";
        public const string GeneralUnhandledError = "Unexpected error occurred. Please, restart the application and try again! If the problem persists contact Elnolix support.";
        public const string OnExitIfAppProcessing = "Hold on! You've got files that are currently being uploaded for posting. We suggest only signing out once these have been sent.";
        /// <summary>
        /// Takes one argument, the reason the customisation failed.
        /// </summary>
        public const string CustomizationErrorMessage = "The customisation of app has been failed due to: {0}";
        public const string CheckInternetConnectionErrorMessage = "Issue occured while checking InternetConnection";
        /// <summary>
        /// Takes three arguments: the called target, the method, then the posted data.
        /// </summary>
        public const string ApiCallerErrorMessage = "Something went wrong when try to call {0}, method: {1}, post data: {2}";
        /// <summary>
        /// Takes three arguments: address, folder, then callback.
        /// </summary>
        public const string DownloadFileErrorMessage = "Something went wrong when trying to download file - address: {0}, folder: {1}, callback: {2}";
        public const string UnknownError = "An unknown error occurred. Please try again.";
        public const string Unauthorized = "Unauthorized.";
    }
}
