/*
 * Relative endpoint paths for two sets of web API routes: one class holds the api routes, the
 * other the v2 and v3 routes. These are bare strings, and nothing here builds or checks URLs.
 */
namespace ElnoLix.CommonModels
{
    /// <summary>
    /// Older route set, in which only GetAccessToken starts with a slash.
    /// </summary>
    public class WebApiNavigation
    {
        /// <summary>
        /// If this is resolved as a relative URI against a base address, its leading slash makes it
        /// replace the base's whole path instead of being appended to it.
        /// </summary>
        public const string GetAccessToken = "/token"; // this is URI for authentication token!
        public const string GetUserInfo = "api/Account/UserInfo";
        public const string GetUserPermission = "api/Account/GetUserPermission";
        public const string GetUserPostboxes = "api/Post/GetUserPostboxes";
        public const string GetUserDefaultPostbox = "api/Post/GetUserDefaultPostbox";
        public const string SaveAttachments = "api/Post/SaveAttachments";
        public const string DeleteAttachments = "api/Post/DeleteAttachments";
        public const string CheckUniqueness = "api/Post/CheckUniqueness";
        public const string GetConfigurationSetting = "api/Config/GetConfig";
        public const string GetAppVersion = "api/Config/AppVersion";
        public const string IsServiceAvailabe = "api/Config/IsServiceAvailable";
        public const string ReceivePreferences = "api/Post/ReceivePreferences";
        public const string ItemPreferences = "api/Post/ItemPreferences";
        public const string UploadItem = "api/Post/UploadItem";
        public const string ReceiveUploadV3 = "api/Post/v3/ReceiveUpload";
        public const string ReceiveUnsuccess = "api/Post/ReceiveUnsuccess";
        public const string Heartbeat = "api/Heartbeat/Ping";
        public const string ClearCache = "api/Config/ClearCache";
        public const string SaveTemporaryFile = "api/TemporaryFile/Save";
        public const string GetTemporaryFile = "api/TemporaryFile/Get";
        public const string DeleteTemporaryFile = "api/TemporaryFile/Delete";
    }

    /// <summary>
    /// Newer route set. Its constants are copied into compiled callers, so a changed path takes
    /// effect only after those callers are rebuilt.
    /// </summary>
    public class WebApiCoreNavigation
    {
        public const string Login = "v2/Auth/Login";
        public const string GetAccessToken = "v2/Auth/RefreshToken"; // this is URI for authentication token!
        public const string GetUserPermission = "v2/MyDetails/Permissions";
        public const string GetUserPostboxes = "v2/Send/Postboxes";
        public const string GetCurrentUser = "v2/User/Current";
        /// <summary>
        /// Uses v3, while every other path in this set is v2.
        /// </summary>
        public const string UploadDocument = "v3/Send/DocumentAsync";
        public const string GetUserSubmissionStatus = "v2/Send/UserSubmissionStatus";
        /// <summary>
        /// Same path as GetUserPostboxes, so anything that tells the two calls apart lies outside
        /// these strings.
        /// </summary>
        public const string GetUserDefaultPostbox = "v2/Send/Postboxes";
        public const string GetConfigurationSetting = "v2/Configuration";
        public const string GetAppVersion = "v2/Configuration/AppVersion";
        public const string Heartbeat = "v2/Configuration/Ping";
        /// <summary>
        /// Save, Get and Delete share one path, so only the request itself, not the path, separates
        /// them.
        /// </summary>
        public const string SaveTemporaryFile = "v2/TemporaryFile";
        public const string GetTemporaryFile = "v2/TemporaryFile";
        public const string DeleteTemporaryFile = "v2/TemporaryFile";

        public const string LoginSSO = "v2/Auth/LoginSSO";
    }
}
