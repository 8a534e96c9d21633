/*
 * Holds the fixed user-facing text for status, login, folder, upload-tray and update messages as
 * string constants; several are composite format strings whose numbered placeholders are filled by
 * string.Format at the point of use.
 */
namespace CyneTro.Messages
{
    public class Info
    {
        #region Public Properties
        public const string InitialisingInfo = "Postbox is initialising";
        public const string SuccessfullLogin = "You have successfully loged in.";
        public const string SignInWait = "You are signing in...";
        public const string CreateDirectory = "The directory was created successfully.";
        public const string DeleteDirectory = "The directory was deleted successfully.";
        public const string DeleteCofirmation = "Are you sure to want to delete {0}?";
        public const string TrayTiteSuccess = "Success";
        public const string TrayTiteFail = "File upload failure";
        public const string TraySuccess = "The file {0} has been uploaded successfully.";
        public const string TrayUnSuccess = "The file {0} has failed.";
        /// <summary>
        /// Placeholder {1} is the shared denominator in both counts, so
        /// string.Format(TrayMultiRecipientMessage, "a.pdf", 5, 3, 2) gives "a.pdf: 3/5 successful,
        /// 2/5 failed"; the two variants below reuse {1} and {2} the same way.
        /// </summary>
        public const string TrayMultiRecipientMessage = "{0}: {2}/{1} successful, {3}/{1} failed";
        public const string TrayMultiRecipientMessageCompleteSuccess = "{0}: {2}/{1} successful";
        public const string TrayMultiRecipientMessageCompleteUnSuccess = "{0}: {2}/{1} failed";
        public const string StartUploading = "File/s are uploading...";
        public const string UpdateRequired = "Update Required";
        public const string NewVersion = "New version {0} available";
        #endregion Public Properties
    }
}
