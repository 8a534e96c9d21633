/*
 * Runs the login screen and uploads the printed PDF once a usable access token exists. Initialize
 * reads the saved token file into the shared Common.Identity.AutoLoginModel and then reuses,
 * refreshes or drops that token. Password login goes through Login and CreateLoginRequest, and SSO
 * through MicrosoftSSOManager; a successful login ends in UploadFile. A finished upload sets
 * UploadedFileUrl, which MainViewModel watches to switch to the PDF screen, while AutoLoginFailed
 * switches it back to this screen. A first 401 from the upload posts to the refresh endpoint,
 * which feeds CreateLoginRequest and so retries the upload once.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ElnoLix.CommonModels.Extensions;
using ElnoLix.CommonModels.Results;
using ElnoLix.Utilities.Enums;
using Elnolix.PdfDriver.BL;
using Elnolix.PdfDriver.Commands;
using Elnolix.PdfDriver.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;

namespace Elnolix.PdfDriver.ViewModels
{
    /// <summary>
    /// View Model representing the login screen.
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
        private readonly ILog logger = LogManager.GetLogger(typeof(LoginViewModel));
        /// <summary>
        /// PDF path passed in at construction; UploadFile sends this file, and Initialize stops at
        /// once when it is an empty string.
        /// </summary>
        private readonly string _pdfPath;

        /// <summary>
        /// Used by MicrosoftSSOLogin for signing in and by LoginIfTokenExists for refreshing SSO
        /// tokens.
        /// </summary>
        private readonly MicrosoftSSOManager mssoManager;
        private ICommand signInCommand;

        private ICommand ssoLoginCommand;
        private ICommand togglePasswordVisibilityCommand;

        /// <summary>
        /// Starts true from the constructor; CreateLoginRequest copies it into AutoLogin, and
        /// GetRefreshToken passes it to TokenManager.SaveTokenModel.
        /// </summary>
        private bool rememberMe;
        private string email;
        private string password;
        private string token;
        private string uploadedFileUrl;
        private bool autoLoginFailed;
        private bool isPasswordVisible;
        /// <summary>
        /// Set while RefreshToken runs from UploadFile's 401 handler; because RefreshToken leads
        /// back into UploadFile through CreateLoginRequest, this flag keeps a second 401 from
        /// starting another refresh.
        /// </summary>
        private bool isRetryingAfterRefresh;

        /// <summary>
        /// Constructor. Takes in the path of the PDF we are working with while we login and upload it to our system.
        /// </summary>
        /// <param name="pdfPath"></param>
        public LoginViewModel(string pdfPath)
        {
            _pdfPath = pdfPath;
            rememberMe = true;

            mssoManager = new MicrosoftSSOManager();
        }

        /// <summary>
        /// Created on first read and always executable; it runs MicrosoftSSOLogin, whose async void
        /// body the command does not await.
        /// </summary>
        public ICommand SSOLogin
        {
            get
            {
                if (ssoLoginCommand == null)
                {
                    ssoLoginCommand = new RelayCommand(o =>
                    {
                        MicrosoftSSOLogin();
                    }, p => true);
                }
                return ssoLoginCommand;
            }
            set
            {
                RaisePropertyChanged(nameof(SSOLogin));
                ssoLoginCommand = value;
            }
        }

        /// <summary>
        /// Created on first read and always executable. Login contains no await, so its whole body,
        /// network calls and upload included, runs synchronously on the thread that executes the
        /// command.
        /// </summary>
        public ICommand SignIn
        {
            get
            {
                if (signInCommand == null)
                {
                    signInCommand = new RelayCommand(o =>
                    {
                        Login();
                    }, p => true);
                }
                return signInCommand;
            }
            set
            {
                RaisePropertyChanged(nameof(SignIn));
                signInCommand = value;
            }
        }

        /// <summary>
        /// Created on first read; each execution flips IsPasswordVisible.
        /// </summary>
        public ICommand TogglePasswordVisibilityCommand
        {
            get
            {
                if (togglePasswordVisibilityCommand == null)
                {
                    togglePasswordVisibilityCommand = new RelayCommand(o =>
                    {
                        TogglePasswordVisibility();
                    }, p => true);
                }
                return togglePasswordVisibilityCommand;
            }
            set
            {
                togglePasswordVisibilityCommand = value;
                RaisePropertyChanged(nameof(TogglePasswordVisibilityCommand));
            }
        }

        /// <summary>
        /// Gets or sets whether to save login details for further requests. Remember me.
        /// </summary>
        public bool RememberMe
        {
            get { return rememberMe; }
            set
            {
                if (rememberMe != value)
                {
                    rememberMe = value;
                    RaisePropertyChanged(nameof(RememberMe));
                }
            }
        }

        /// <summary>
        /// Gets or sets the email address/login name of the user who is logging in.
        /// </summary>
        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                if (email != value)
                {
                    email = value;
                    RaisePropertyChanged(nameof(Email));
                }
            }
        }

        /// <summary>
        /// Gets or sets the password of the user who is logging in.
        /// </summary>
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                if (password != value)
                {
                    password = value;
                    RaisePropertyChanged(nameof(Password));
                }
            }
        }

        /// <summary>
        /// Gets or sets the token the server returns upon successful login. This token then grants access to the server as this user.
        /// </summary>
        public string Token
        {
            get
            {
                return token;
            }
            set
            {
                if (token != value)
                {
                    token = value;
                    RaisePropertyChanged(nameof(Token));
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this one raises the change event on every set, even with the
        /// same value, so each completed upload notifies MainViewModel, which then builds a new
        /// PdfDriverViewModel.
        /// </summary>
        public string UploadedFileUrl
        {
            get
            {
                return uploadedFileUrl;
            }
            set
            {
                if (uploadedFileUrl != value)
                {
                    uploadedFileUrl = value;
                }

                RaisePropertyChanged(nameof(UploadedFileUrl));
            }
        }

        /// <summary>
        /// Notifies only on a change, so setting true while it is already true raises nothing and
        /// MainViewModel does not react again.
        /// </summary>
        public bool AutoLoginFailed
        {
            get
            {
                return autoLoginFailed;
            }
            set
            {
                if (autoLoginFailed != value)
                {
                    autoLoginFailed = value;
                    RaisePropertyChanged(nameof(AutoLoginFailed));
                }
            }
        }

        /// <summary>
        /// Gets whether password is visible
        /// </summary>
        public bool IsPasswordVisible
        {
            get
            {
                return isPasswordVisible;
            }
            set
            {
                if (isPasswordVisible != value)
                {
                    isPasswordVisible = value;
                    RaisePropertyChanged(nameof(IsPasswordVisible));
                    // EyeIcon is computed from IsPasswordVisible, so its binding must be told to
                    // refresh here too.
                    RaisePropertyChanged(nameof(EyeIcon));
                }
            }
        }

        /// <summary>
        /// Loads the stored login details and, if they still allow logging in, uploads the PDF to the system.
        /// </summary>
        public async Task Initialize()
        {
            // An empty path shows the error and returns before any token file is read or any
            // request is sent.
            if (_pdfPath == string.Empty)
            {
                logger.Error("No file was sent by Printer Driver");
                Error = "Error: No file was sent by Printer Driver";
                return;
            }

            // LoadAutoLoginModel must run first: LoginIfTokenExists reads the
            // Common.Identity.AutoLoginModel it sets, which is a new empty model when no token
            // file exists.
            LoadAutoLoginModel();
            // When no usable token results, nothing is uploaded, and the user signs in through the
            // SignIn or SSOLogin command.
            if (await LoginIfTokenExists())
            {
                TryUploadFile();
            }
            return;
        }

        /// <summary>
        /// Posts the email and password as a JSON body to v2/Auth/Login and hands the request to
        /// CreateLoginRequest, which reads the reply, stores the token and uploads the PDF. The
        /// inner catch covers the server round trip, where an error status throws from GetResponse,
        /// and shows the credentials message. The outer catch covers building and writing the
        /// request.
        /// </summary>
        private async Task Login()
        {
            try
            {
                IsLoading = true;
                HttpWebRequest request = WebRequest.CreateHttp(Settings.ApiUrl + "v2/Auth/Login");

                request.KeepAlive = true;
                // Timeout is in milliseconds: 600000 ms is 10 minutes.
                request.Timeout = 600000;
                request.Method = "POST";

                Dictionary<string, string> postParams = new Dictionary<string, string>();
                postParams.Add("Email", email);
                postParams.Add("Password", password);

                string postData = string.Empty;
                foreach (var key in postParams.Keys)
                {
                    postData = postData + HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(postParams[key]) + "&";
                }

                request.ContentType = "application/json";

                // The body is the dictionary serialized as a JSON object with Email and Password
                // members, matching the application/json content type.
                string json = JsonConvert.SerializeObject(postParams);
                byte[] dataBytes = Encoding.UTF8.GetBytes(json);

                // ContentLength uses the UTF-8 byte count, not the string length, so a password
                // with non-ASCII characters still matches the bytes written.
                request.ContentLength = dataBytes.Length;
                using (Stream dataStream = request.GetRequestStream())
                {
                    dataStream.Write(dataBytes, 0, dataBytes.Length);
                }

                try
                {
                    CreateLoginRequest(request);
                }
                catch (Exception e)
                {
                    logger.Error(string.Format("Something went wrong when trying to create login request. Email: {0}", email), e);
                    IsLoading = false;
                    Error = "Oops, check your email and password";
                }
                return;
            }
            catch (Exception e)
            {
                logger.Error(string.Format("Something went wrong when trying to login. Email: {0}", email), e);
                IsLoading = false;
                Error = "An unknown error occurred. Please try again.";
            }
        }

        /// <summary>
        /// Clears any earlier error, asks MicrosoftSSOManager for an access token, stores it in
        /// Token and then uploads the PDF.
        /// </summary>
        private async void MicrosoftSSOLogin()
        {
            IsLoading = true;
            Error = string.Empty;

            try
            {
                Token = await mssoManager.SSOLogin();
            }
            catch (Exception exc)
            {
                IsLoading = false;
                Error = exc.Message;
                logger.Error("Something went wrong when trying to login with Microsoft SSO.", exc);
            }

            UploadFile();
        }

        /// <summary>
        /// Uses the current RememberMe choice; RefreshToken calls the two-argument overload with
        /// true instead.
        /// </summary>
        private void CreateLoginRequest(HttpWebRequest request)
        {
            CreateLoginRequest(request, RememberMe);
        }

        /// <summary>
        /// Sends the request and, only on status 200, reads the body as an
        /// ApiCoreResultModel&lt;AutoLoginModel&gt;. Its Data becomes the shared
        /// Common.Identity.AutoLoginModel with AutoLogin set to remember, its access token goes
        /// into Token, the model is saved through TokenManager, and the PDF is uploaded. Any other
        /// success status closes the response without uploading; error statuses throw from
        /// GetResponse and are handled by the caller.
        /// </summary>
        private void CreateLoginRequest(HttpWebRequest request, bool remember)
        {
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            if (response.StatusCode == HttpStatusCode.OK)
            {
                using (var sr = new StreamReader(response.GetResponseStream(), Encoding.ASCII))
                {
                    string body = sr.ReadToEnd();
                    response.Close();
                    Common.Identity.AutoLoginModel = JsonConvert.DeserializeObject<ApiCoreResultModel<AutoLoginModel>>(body).Data;
                    // This flag decides whether LoginIfTokenExists later reuses or refreshes this
                    // token without asking the user.
                    Common.Identity.AutoLoginModel.AutoLogin = remember;
                    Token = Common.Identity.AutoLoginModel.AccessToken;
                    TokenManager.SaveTokenModel(Common.Identity.AutoLoginModel, remember);

                    // UploadFile runs inside the using block, so the upload, and any refresh it
                    // triggers, finishes before this method returns.
                    UploadFile();
                }
            }
            response.Close();
        }

        /// <summary>
        /// Reads the per-user token file at TokenFilePath (Settings.DataDirectory, LoginData, user
        /// name, token.txt) as JSON into the shared model and copies its access token into Token.
        /// Without the file, the shared model becomes a new AutoLoginModel and Token keeps its
        /// value. The returned object is the same instance that Common.Identity now holds.
        /// </summary>
        public AutoLoginModel LoadAutoLoginModel()
        {
            var tokenFile = TokenFilePath;
            if (File.Exists(tokenFile))
            {
                Common.Identity.AutoLoginModel = JsonConvert.DeserializeObject<AutoLoginModel>(File.ReadAllText(tokenFile));
                Token = Common.Identity.AutoLoginModel.AccessToken;
                return Common.Identity.AutoLoginModel;
            }
            Common.Identity.AutoLoginModel = new AutoLoginModel();
            return Common.Identity.AutoLoginModel;
        }

        /// <summary>
        /// Returns true without any request when the stored token has not expired and either
        /// AutoLogin is set or the provider is Microsoft. Otherwise it tries a refresh: Microsoft
        /// tokens go through MicrosoftSSOManager, and others are refreshed only when AutoLogin is
        /// set, since &amp;&amp; skips GetRefreshToken when it is false. Example: an expired
        /// password-login token saved with AutoLogin false returns false with no network call. An
        /// exception during the refresh is logged and also returns false.
        /// </summary>
        public async Task<bool> LoginIfTokenExists()
        {
            if (Common.Identity.AutoLoginModel.ExpiryDate > DateTime.UtcNow)
            {
                if (Common.Identity.AutoLoginModel.AutoLogin || Common.Identity.AutoLoginModel.SSOProvider == ElnoLix.Utilities.Enums.SSOProvider.Microsoft)
                {
                    Token = Common.Identity.AutoLoginModel.AccessToken;
                    return true;
                }
            }
            // Token is set before any refresh, so it holds the stored access token even when
            // refreshing fails.
            Token = Common.Identity.AutoLoginModel.AccessToken;

            try
            {
                bool hasRefreshedToken = false;

                // Check if the SSOProvider is Microsoft
                if (Common.Identity.AutoLoginModel.SSOProvider == ElnoLix.Utilities.Enums.SSOProvider.Microsoft)
                {
                    // Perform Microsoft SSO refresh token logic
                    hasRefreshedToken = await mssoManager.SSORefreshToken();
                }
                else
                {
                    // Perform standard refresh token logic
                    hasRefreshedToken = Common.Identity.AutoLoginModel.AutoLogin && GetRefreshToken();
                }

                // Token is read again from the shared model, which GetRefreshToken replaces on
                // success.
                if (hasRefreshedToken)
                {
                    Token = Common.Identity.AutoLoginModel.AccessToken;
                }

                return hasRefreshedToken;
            }
            catch (Exception e)
            {
                logger.Error("Something went wrong when trying to login if token exist.", e);
                IsLoading = false;
            }

            return false;
        }

        /// <summary>
        /// Posts the current access and refresh tokens through APICaller to v2/Auth/RefreshToken.
        /// On status 200 the returned model is saved with the RememberMe choice and becomes the
        /// shared model; any other status, or an exception, returns false and leaves the shared
        /// model as it was.
        /// </summary>
        private bool GetRefreshToken()
        {
            try
            {
                Dictionary<string, string> postData = new Dictionary<string, string>();
                postData.Add("AccessToken", Common.Identity.AutoLoginModel.AccessToken);
                postData.Add("RefreshToken", Common.Identity.AutoLoginModel.RefreshToken);

                ApiCoreResultModel<AutoLoginModel> result = APICaller.Call<AutoLoginModel>("v2/Auth/RefreshToken", "POST", null, postData);

                if (result.StatusCode == 200)
                {
                    TokenManager.SaveTokenModel(result.Data, RememberMe);
                    Common.Identity.AutoLoginModel = result.Data;

                    return true;
                }
            }
            catch (Exception e)
            {
                logger.Error("Something went wrong when trying to login if token exist.", e);
                IsLoading = false;
            }

            return false;
        }

        /// <summary>
        /// Used by Initialize so that an exception escaping UploadFile is logged and stops the
        /// loading indicator instead of reaching the awaiting caller.
        /// </summary>
        private void TryUploadFile()
        {
            try
            {
                UploadFile();
            }
            catch (Exception e)
            {
                logger.Error("Something went wrong when trying to upload file", e);
                IsLoading = false;
            }
        }

        /// <summary>
        /// Called from UploadFile after a first 401. Posts the stored access and refresh tokens as
        /// JSON to v2/Auth/RefreshToken and passes the request to CreateLoginRequest with remember
        /// forced to true, which saves the new token and runs UploadFile again.
        /// </summary>
        private void RefreshToken()
        {
            try
            {
                HttpWebRequest request = WebRequest.CreateHttp(Settings.ApiUrl + "v2/Auth/RefreshToken");

                request.KeepAlive = true;
                request.Timeout = 600000;
                request.Method = "POST";

                var postParams = new Dictionary<string, string>
                {
                    { "AccessToken", Common.Identity.AutoLoginModel.AccessToken },
                    { "RefreshToken", Common.Identity.AutoLoginModel.RefreshToken }
                };

                string postData = String.Empty;
                foreach (var key in postParams.Keys)
                {
                    postData += HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(postParams[key]) + "&";
                }

                request.ContentType = "application/json";

                string json = JsonConvert.SerializeObject(postParams);
                byte[] dataBytes = Encoding.UTF8.GetBytes(json);

                request.ContentLength = dataBytes.Length;
                request.ContentLength = dataBytes.Length;
                using (Stream dataStream = request.GetRequestStream())
                {
                    dataStream.Write(dataBytes, 0, dataBytes.Length);
                }
                try
                {
                    CreateLoginRequest(request, true);
                }
                catch (Exception e)
                {
                    // A failed refresh overwrites the token file with AutoLoginModel.Empty, so the
                    // next start finds no stored token to reuse, and raises AutoLoginFailed so
                    // MainViewModel shows this login screen.
                    logger.Error("Something went wrong when trying to create login request.", e);
                    var json_ = JsonConvert.SerializeObject(AutoLoginModel.Empty);
                    File.WriteAllText(TokenFilePath, json_);
                    IsLoading = false;
                    AutoLoginFailed = true;
                }
            }
            catch (Exception e)
            {
                logger.Error("Something went wrong when trying to refresh token.", e);
                IsLoading = false;
            }
        }

        /// <summary>
        /// Posts the PDF with WebClient.UploadFile, which sends it as a multipart form by POST, to
        /// v2/TemporaryFile, with the current Token as a bearer header. The reply body is taken as
        /// a path relative to ApiUrl.
        /// </summary>
        private void UploadFile()
        {
            IsLoading = true;
            string bearer = "Bearer " + Token;
            using (WebClient client = new WebClient())
            {
                try
                {
                    client.AddDefaultProxy();
                    client.Headers.Add("Authorization", bearer);
                    var url = Common.Settings.ApiUrl + "v2/TemporaryFile";
                    var data = client.UploadFile(url, _pdfPath);
                    // Backslashes and double quotes are stripped from the reply, so a JSON string
                    // reply "tmp/a.pdf" with its quotes becomes tmp/a.pdf.
                    string result = System.Text.Encoding.UTF8.GetString(data, 0, data.Length).Replace("\\", "").Replace("\"", "");
                    UploadedFileUrl = HttpUtility.UrlEncode(Common.Settings.ApiUrl + result);
                    IsLoading = false;
                }
                catch (WebException e)
                {
                    // Only a first 401 leads to a token refresh. Other HTTP errors, a 401 after
                    // the refresh, or failures with no response, show the login screen.
                    bool isLoginFailedAgain = (e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized;
                    // Trace: a first 401 sets the flag and calls RefreshToken, whose
                    // CreateLoginRequest calls UploadFile again; if that upload also gets a 401,
                    // the flag is still set, so the else branch raises AutoLoginFailed. The
                    // finally clears the flag so a later upload may refresh once more.
                    if (isLoginFailedAgain && !isRetryingAfterRefresh)
                    {
                        isRetryingAfterRefresh = true;
                        try
                        {
                            RefreshToken();
                        }
                        finally
                        {
                            isRetryingAfterRefresh = false;
                        }
                    }
                    else
                    {
                        IsLoading = false;
                        AutoLoginFailed = true;
                        logger.Error("Autologin failed.", e);
                    }
                }
                catch (Exception e)
                {
                    // Errors other than WebException only clear the loading state and are logged;
                    // AutoLoginFailed is not raised, so the screen stays as it is.
                    IsLoading = false;
                    logger.Error($"Something went wrong when trying to upload file. Path: {_pdfPath}", e);
                }
            }
        }

        public string ForgotPasswordLink
        {
            get
            {
                // No slash is inserted, so MatrixUrl must end with one for the link to be valid.
                return $"{PdfDriver.Common.Settings.MatrixUrl}auth/forgot-password";
            }
        }

        public string AppLink
        {
            get
            {
                return PdfDriver.Common.Settings.MatrixUrl;
            }
        }

        public string EyeIcon
        {
            get
            {
                // While the password is shown the icon is eyenotvisible.png; otherwise it is
                // eyevisible.png.
                return IsPasswordVisible ? "/Resources/eyenotvisible.png" : "/Resources/eyevisible.png";
            }
        }

        private void TogglePasswordVisibility()
        {
            IsPasswordVisible = !IsPasswordVisible;
        }
    }
}
