/*
 * Signs users in and out against a backend API, either with email and password or through
 * Microsoft single sign-on with MSAL, and keeps the signed-in state in three places: the static
 * Identity values, the "User" and "Configuration" memory-cache entries, and a per-user token file.
 * Each login path follows the same order: get a backend or MSAL token, save it through
 * TokenManager, set Identity, reload the profile into the cache with AsyncUpdateUserInfo, then
 * check the cached profile and call MakeCurrentUser. LoginIfTokenExists reuses the token file by
 * refreshing its tokens, and SignOut clears Identity and overwrites the file. The static
 * IsMicrosoftLogin flag, shared by all instances, tells SignOut whether MSAL and browser sign-out
 * are needed.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using IWshRuntimeLibrary;
using log4net;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using ElnoLix.CommonModels.Models;
using ElnoLix.CommonModels.Results;
using ElnoLix.Utilities.Enums;
using CyneTro.Helper;
using CyneTro.MemoryCacheProviders;
using CyneTro.MemoryCacheProviders.Models;

namespace CyneTro.BL
{
    class LoginManager : BaseManager
    {
        /// <summary>
        /// One file per Windows user name under the data directory. SignOut writes to it and
        /// LoginIfTokenExists reads it and deletes it when a refresh fails.
        /// </summary>
        readonly string TokenFilePath = Path.Combine(Setting.DataDirectory, "LoginData", Environment.UserName, "token.txt");
        static readonly string ClientId = ConfigurationManager.AppSettings["ClientId"];
        static readonly string TenantId = ConfigurationManager.AppSettings["TenantId"];
        public static readonly string[] MSSSOScopes = { ConfigurationManager.AppSettings["Scopes"] };
        static readonly string[] MSGraphScopes = { "User.Read", "GroupMember.Read.All" };
        static readonly string RedirectUrl = ConfigurationManager.AppSettings["RedirectUrl"];

        /// <summary>
        /// Built once and shared through MSALClient, so its token cache and accounts outlive any
        /// single LoginManager. The authority URL is scoped to the configured tenant, and the true
        /// argument asks MSAL to validate that authority.
        /// </summary>
        static readonly IPublicClientApplication _msalClient = PublicClientApplicationBuilder
            .Create(ClientId)
            .WithAuthority($"https://login.microsoftonline.com/{TenantId}", true)
            .WithRedirectUri(RedirectUrl)
            .Build();

        public static IPublicClientApplication MSALClient => _msalClient;

        /// <summary>
        /// Set true by DoSSOLogin just before the backend call and reset to false on each of its
        /// reported failures. AsyncLogin and SignOut also reset it.
        /// </summary>
        public static bool IsMicrosoftLogin = false;

        public LoginManager() : base(typeof(LoginManager)) { }

        /// <summary>
        /// With rememberMe true, a Microsoft user keeps the MSAL account and no logout page is
        /// shown. Local sign-out still happens in both cases.
        /// </summary>
        public void SignOut(bool rememberMe = false)
        {
            // Read before anything is cleared so the same profile object can be stored again below
            // with its login data removed.
            var user = MemoryCacheProvider.Get<UserProfile>("User");

            if (IsMicrosoftLogin)
            {
                // The WinForms form and browser are created and shown on the WPF dispatcher
                // thread. Blocking on Result and Wait inside the delegate keeps SignOut
                // synchronous.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (!rememberMe)
                    {
                        var accounts = _msalClient.GetAccountsAsync().Result;
                        // Removes only the first cached account from MSAL.
                        _msalClient.RemoveAsync(accounts.FirstOrDefault()).Wait();

                        //logout from sso
                        var ssologoutUrl = $"https://login.microsoftonline.com/{TenantId}/oauth2/v2.0/logout";
                        System.Windows.Forms.WebBrowser browser = new System.Windows.Forms.WebBrowser
                        {
                            ScriptErrorsSuppressed = true,
                            Dock = System.Windows.Forms.DockStyle.Fill,
                        };

                        System.Windows.Forms.Form frm = new System.Windows.Forms.Form
                        {
                            Width = 450,
                            Height = 650,
                            Text = "Signing out...",
                            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                        };

                        frm.Controls.Add(browser);
                        browser.Navigate(ssologoutUrl);

                        // Modal, so SignOut waits here until the user closes the logout window
                        // before it clears local state.
                        frm.ShowDialog();
                    }
                });

            }

            Identity.CurrentUserEmail = string.Empty;
            Identity.CurrentUserId = Guid.Empty;
            Identity.Token = string.Empty;
            Identity.ExpiryDate = null;

            // The profile stays cached with auto-login off and no access token. A null user is
            // stored again unchanged by the Set call below.
            if (user != null)
            {
                user.AutoLogin = false;
                user.AccessToken = null;
            }

            MemoryCacheProvider.Set("User", user, TimeSpan.FromHours(24));

            // Overwrites the saved tokens, so a later LoginIfTokenExists reads this empty model
            // instead of the previous session.
            AutoLoginModel token = AutoLoginModel.Empty;
            string json = JsonConvert.SerializeObject(token);
            File.WriteAllText(TokenFilePath, json);
            IsMicrosoftLogin = false;
        }

        /// <summary>
        /// Returns a user-facing error, or on success the text that MakeCurrentUser reported from
        /// folder creation. Callers test the result with IsNullOrEmpty, as the other methods here
        /// do.
        /// </summary>
        public async Task<string> AsyncLogin(string email, string password, bool autoLogin)
        {
            IsMicrosoftLogin = false;
            Dictionary<string, string> inputModel = new Dictionary<string, string>();
            inputModel.Add("Email", email);
            inputModel.Add("Password", password);

            // Any status other than 200 gives the same message, so a bad password, a server error
            // and an inactive account look alike to the user.
            ApiCoreResultModel<AutoLoginModel> loginResult = await APICaller.AsyncCall<AutoLoginModel>("v2/Auth/Login", "POST", null, inputModel);

            if (loginResult.StatusCode != 200)
            {
                return "Oops, check your email and password.";
            }

            //save token
            TokenManager.SaveTokenModel(loginResult.Data, autoLogin);

            //update last login date
            Identity.LastLogin = DateTime.UtcNow;
            // Identity gets the token before AsyncUpdateUserInfo runs, and the cached profile is
            // only filled in by that call.
            Identity.Token = loginResult.Data.AccessToken;
            Identity.ExpiryDate = loginResult.Data.ExpiryDate;


            var updateError = await AsyncUpdateUserInfo(loginResult.Data.AccessToken, autoLogin);

            if (!string.IsNullOrEmpty(updateError))
            {
                return updateError;
            }

            //check user
            UserProfile userInfo = MemoryCacheProvider.Get<UserProfile>("User");
            // Taken from the profile that AsyncUpdateUserInfo just cached. CheckUserStatusLocally
            // then sets the same values again through MakeCurrentUser.
            Identity.CurrentUserId = userInfo.Id;
            Identity.CurrentUserEmail = userInfo.Email;
            // Returns false with a message if the cached user is missing or inactive. Otherwise
            // statusError holds the folder-creation error.
            bool checkUserStatus = CheckUserStatusLocally(loginResult.Data.ExpiryDate, out string statusError);

            if (!checkUserStatus)
            {
                return statusError;
            }

            //update system configuration
            AsyncUpdateSystemConfiguration(loginResult.Data.AccessToken);

            // AsyncUpdateSystemConfiguration is not awaited, so this can return before the
            // "Configuration" entry is replaced.
            return statusError;
        }       

        /// <summary>
        /// Silent login at start-up. It returns true only if the saved tokens refresh, the profile
        /// reloads, and the user is active.
        /// </summary>
        public async Task<bool> LoginIfTokenExists()
        {
            if (File.Exists(TokenFilePath))
            {
                string json = File.ReadAllText(TokenFilePath);
                AutoLoginModel response = JsonConvert.DeserializeObject<AutoLoginModel>(json);
                // A missing file, JSON that deserializes to null, or a file saved without
                // auto-login all skip the refresh and return false.
                if (response != null && response.AutoLogin)
                {
                    Dictionary<string, string> tokenInputModel = new Dictionary<string, string>()
                    {
                        {"AccessToken", response.AccessToken},
                        {"RefreshToken", response.RefreshToken },
                    };

                    ApiCoreResultModel<AutoLoginModel> refreshResult = await APICaller.AsyncCall<AutoLoginModel>("v2/Auth/RefreshToken", "POST", null, tokenInputModel);

                    if (refreshResult.StatusCode != 200)
                    {
                        // A rejected refresh removes the file, so the next start does not try the
                        // same tokens again.
                        File.Delete(TokenFilePath);
                        return false;
                    }

                    //Save new tokens
                    TokenManager.SaveTokenModel(refreshResult.Data, true);

                    //update last login date
                    Identity.LastLogin = DateTime.UtcNow;
                    Identity.Token = refreshResult.Data.AccessToken;
                    Identity.ExpiryDate = refreshResult.Data.ExpiryDate;

                    // Passing true keeps auto-login on in the rebuilt cached profile.
                    var result = await AsyncUpdateUserInfo(refreshResult.Data.AccessToken, true);

                    if (!string.IsNullOrEmpty(result))
                    {
                        logger.Error($"Can not update user info with existing token. Error: {result}");
                        return false;
                    }

                    //check user
                    var userInfo = MemoryCacheProvider.Get<UserProfile>("User");
                    if (userInfo == null || !userInfo.IsActive)
                    {
                        return false;
                    }
                    // The folder error from MakeCurrentUser is not inspected here, so an active
                    // user gets true even if that error is set.
                    MakeCurrentUser(userInfo, out string currentUserError, refreshResult.Data.ExpiryDate);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Synchronous refresh of only the print permission flags on the cached profile. It returns
        /// false and leaves the cache unchanged on a non-200 reply, a missing cached user, or an
        /// inactive user.
        /// </summary>
        public bool UpdateUserPermission(string token)
        {
            Dictionary<string, string> inputModel = new Dictionary<string, string>();

            ApiCoreResultModel<UserPermissionModel> permissionResult = APICaller.Call<UserPermissionModel>("v2/MyDetails/Permissions", "GET", token, inputModel, true);

            if (permissionResult.StatusCode != 200)
            {
                return false;
            }

            UserProfile cacheUser = MemoryCacheProvider.Get<UserProfile>("User");

            if (cacheUser == null)
            {
                return false;
            }

            if (!permissionResult.Data.IsActive)
            {
                return false;
            }

            // GetValueOrDefault turns a missing permission into false. PriceVisibility is not
            // refreshed here; only AsyncUpdateUserInfo sets it.
            cacheUser.CanPrintMono = permissionResult.Data.Mono.GetValueOrDefault();
            cacheUser.CanPrintColour = permissionResult.Data.Colour.GetValueOrDefault();
            cacheUser.CanPrintFirstClass = permissionResult.Data.FirstClass.GetValueOrDefault();
            cacheUser.CanPrintSecondClass = permissionResult.Data.SecondClass.GetValueOrDefault();
            cacheUser.CanPrintEcoClass = permissionResult.Data.EcoClass.GetValueOrDefault();
            cacheUser.CanPrintPriorityClass = permissionResult.Data.PriorityClass.GetValueOrDefault();
            cacheUser.UpdatedDate = DateTime.UtcNow;

            MemoryCacheProvider.Set("User", cacheUser, TimeSpan.FromHours(24));
            return true;
        }

        /// <summary>
        /// Blocking counterpart of AsyncUpdateSystemConfiguration. It sets CreatedDate but not
        /// UpdatedDate on the cached entry.
        /// </summary>
        public void UpdateSystemConfiguration(string token)
        {
            Dictionary<string, string> inputModel = new Dictionary<string, string>();
            ApiCoreResultModel<ConfigurationModel> result = APICaller.Call<ConfigurationModel>("v2/Configuration", "GET", token, inputModel, true);
            MemoryCacheProvider.Set("Configuration", new MemoryCacheProviders.Models.Configuration
            {
                MaxNumberOfSheetDuplex = result.Data.MaxNumberOfSheetDuplex,
                MaxNumberOfSheetSimplex = result.Data.MaxNumberOfSheetSimplex,
                DeleteAfterXday = result.Data.DeleteAfterXday,
                LeftTime = result.Data.LeftTime,
                CreatedDate = DateTime.UtcNow
            }, null);
        }

        /// <summary>
        /// Does nothing when no profile is cached. The target comes from Identity.CurrentUserEmail,
        /// so this belongs after a login has set it.
        /// </summary>
        public void CreateMyDocumentShortcut()
        {
            UserProfile user = MemoryCacheProvider.Get<UserProfile>("User");

            if (user == null)
                return;

            string documentsPath2 = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The user's first and last names are part of the shortcut name, so each user gets a
            // separate .lnk file in the Personal folder.
            string shortCutName = $"My Postbox Folders - {user.FirstName} {user.LastName}";
            var shortCutLocation = PathHelper.GetRootFloderPath(Identity.CurrentUserEmail);

            // Creates the COM object for this class id and casts it to IWshShell_Class to get
            // CreateShortcut.
            var shellObject = (IWshShell_Class)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("F935DC22-1CF0-11D0-ADB9-00C04FD58A0B")));
            var shortcut = shellObject.CreateShortcut(documentsPath2 + "\\" + shortCutName + ".lnk") as IWshShortcut;
            shortcut.TargetPath = shortCutLocation;
            shortcut.Save();
        }

        /// <summary>
        /// Replaces the cached "User" entry with a new profile built from the current-user
        /// endpoint, kept for 24 hours. It returns an empty string on success and the same
        /// credentials message as a failed login on any non-200 reply.
        /// </summary>
        async private Task<string> AsyncUpdateUserInfo(string token, bool autoLogin)
        {
            ApiCoreResultModel<UserCurrentDetails> userInfo = await APICaller.AsyncCall<UserCurrentDetails>("v2/User/Current", "GET", token, new Dictionary<string, string>());
            if (userInfo.StatusCode != 200)
            {
                return "Oops, check your email and password.";
            }

            // The token and the autoLogin flag come from the caller, not the server. Any earlier
            // cached profile, such as one updated by UpdateUserPermission, is replaced as a whole.
            var cacheObject = new UserProfile
            {
                Id = userInfo.Data.Id,
                Email = userInfo.Data.Email,
                IsActive = userInfo.Data.IsActive,
                AccessToken = token,
                AutoLogin = autoLogin,
                CanPrintEcoClass = userInfo.Data.Permissions.EcoClass.GetValueOrDefault(),
                CanPrintPriorityClass = userInfo.Data.Permissions.PriorityClass.GetValueOrDefault(),
                CanPrintMono = userInfo.Data.Permissions.Mono.GetValueOrDefault(),
                CanPrintColour = userInfo.Data.Permissions.Colour.GetValueOrDefault(),
                CanPrintFirstClass = userInfo.Data.Permissions.FirstClass.GetValueOrDefault(),
                CanPrintSecondClass = userInfo.Data.Permissions.SecondClass.GetValueOrDefault(),
                PriceVisibility = userInfo.Data.Permissions.PriceVisibility.GetValueOrDefault(),
                UpdatedDate = DateTime.UtcNow,
                FirstName = userInfo.Data.FirstName,
                LastName = userInfo.Data.LastName
            };

            MemoryCacheProvider.Set("User", cacheObject, TimeSpan.FromHours(24));
            return string.Empty;
        }

        /// <summary>
        /// Runs without being awaited from AsyncLogin. On a null result, a non-200 status or
        /// missing data it returns early and leaves any earlier configuration entry in place.
        /// </summary>
        async private void AsyncUpdateSystemConfiguration(string token)
        {
            Dictionary<string, string> inputModel = new Dictionary<string, string>();
            ApiCoreResultModel<ConfigurationModel> result = await APICaller.AsyncCall<ConfigurationModel>("v2/Configuration", "GET", token, inputModel);
            if (result == null || result.StatusCode != 200 || result.Data == null)
            {
                return;
            }
            // Like UpdateSystemConfiguration, this copies DeleteAfterXday into the cached entry.
            MemoryCacheProvider.Set("Configuration", new MemoryCacheProviders.Models.Configuration
            {
                MaxNumberOfSheetDuplex = result.Data.MaxNumberOfSheetDuplex,
                MaxNumberOfSheetSimplex = result.Data.MaxNumberOfSheetSimplex,
                DeleteAfterXday = result.Data.DeleteAfterXday,
                LeftTime = result.Data.LeftTime,
                CreatedDate = DateTime.UtcNow,
                UpdatedDate = DateTime.UtcNow
            }, null);
        }

        /// <summary>
        /// A missing or inactive user gets the same credentials message as a wrong password. Once
        /// the user passes these checks the result is true, and statusError carries whatever
        /// MakeCurrentUser reports.
        /// </summary>
        private bool CheckUserStatusLocally(DateTime? tokenExpiryDate, out string statusError)
        {
            statusError = string.Empty;
            UserProfile user = MemoryCacheProvider.Get<UserProfile>("User");

            if (user == null)
            {
                statusError = "Oops, check your email and password.";
                return false;
            }

            if (!user.IsActive)
            {
                statusError = "Oops, check your email and password.";
                return false;
            }

            MakeCurrentUser(user, out statusError, tokenExpiryDate);

            return true;
        }

        /// <summary>
        /// Identity.Token comes from the profile's AccessToken, which AsyncUpdateUserInfo set to
        /// the token used to fetch it. The out error is passed straight through from
        /// CreateRootUserFolder.
        /// </summary>
        private void MakeCurrentUser(UserProfile user, out string error, DateTime? tokenExpiryDate = null)
        {
            Identity.CurrentUserId = user.Id;
            Identity.CurrentUserEmail = user.Email;
            Identity.Token = user.AccessToken;
            Identity.LastLogin = DateTime.UtcNow;
            Identity.ExpiryDate = tokenExpiryDate;

            //Create user root folder
            FolderManager folderManager = new FolderManager();
            folderManager.CreateRootUserFolder(PathHelper.GetRootFloderPath(user.Email), out error);
        }

        /// <summary>
        /// Interactive Microsoft login. The MSAL token is sent to the backend together with the
        /// user's directory groups, and on success the same steps as a password login follow. The
        /// SSO token is saved with autoLogin false.
        /// </summary>
        public async Task<string> DoSSOLogin()
        {
            try
            {
                // WithPrompt(Prompt.SelectAccount) shows the account picker even when MSAL already
                // has an account cached. The embedded web view keeps the dialog inside the
                // application.
                AuthenticationResult backendTokenResult = await _msalClient
                    .AcquireTokenInteractive(MSSSOScopes)
                    .WithUseEmbeddedWebView(true)
                    .WithPrompt(Prompt.SelectAccount)
                    .ExecuteAsync();

                IEnumerable<IAccount> accounts = await _msalClient.GetAccountsAsync();
                string accessToken = backendTokenResult.AccessToken;

                // Group lookup failures only give an empty list, so the backend call still goes
                // ahead.
                List<SSOGroupModel> groupResult = await GetUserGroups(backendTokenResult.Account, _msalClient);

                IsMicrosoftLogin = true;
                ApiCoreResultModel<SSOLoginResult> loginResult = await APICaller.AsyncCall<SSOLoginResult>(
                    "v2/Auth/LoginSSO",
                    "POST",
                    accessToken,
                    new { Groups = groupResult },
                    false);


                // A 500 from the backend gets a retry message, and every other non-200 status is
                // treated as bad credentials.
                if (loginResult.StatusCode == 500)
                {
                    IsMicrosoftLogin = false;
                    return "An unknown error occurred. Please try again.";
                }

                if (loginResult.StatusCode != 200)
                {
                    IsMicrosoftLogin = false;
                    return "Invalid login credentials";
                }

                //save token
                DateTime expiryDate = backendTokenResult.ExpiresOn.UtcDateTime;
                var tokenToSave = new AutoLoginModel()
                {
                    AccessToken = accessToken,
                    ExpiryDate = expiryDate,
                    SSOProvider = SSOProvider.Microsoft
                };

                TokenManager.SaveTokenModel(tokenToSave, false);

                //update last login date
                Identity.ExpiryDate = expiryDate;
                Identity.Token = accessToken;
                Identity.LastLogin = DateTime.UtcNow;


                var updateError = await AsyncUpdateUserInfo(accessToken, false);

                if (!string.IsNullOrEmpty(updateError))
                {
                    logger.Error($"User info can not be updated after SSO login. Error: {updateError}");
                    return updateError;
                }

                //check user
                UserProfile userInfo = MemoryCacheProvider.Get<UserProfile>("User");
                if (userInfo == null || !userInfo.IsActive)
                {
                    IsMicrosoftLogin = false;
                    return "Invalid login credentials";
                }
                MakeCurrentUser(userInfo, out string currentUserError, expiryDate);

                return currentUserError;

            }
            catch (UnauthorizedAccessException e)
            {
                logger.Error("The application does not have permissions to save token data.", e);
                return "The application does not have permissions to save token data.";
            }
            catch (Exception e)
            {
                logger.Error("Invalid login credentials", e);
                return "Invalid login credentials";
            }
        }

        /// <summary>
        /// Uses the account from the interactive login to get a Graph token silently, then lists
        /// the groups the user belongs to.
        /// </summary>
        private async Task<List<SSOGroupModel>> GetUserGroups(IAccount account, IPublicClientApplication msalClient)
        {
            try
            {
                AuthenticationResult result = await msalClient.AcquireTokenSilent(MSGraphScopes, account).ExecuteAsync();
                var graphToken = result.AccessToken;

                GraphServiceClient graphClient = new GraphServiceClient(
                new DelegateAuthenticationProvider(
                    async (requestMessage) =>
                    {
                        // The token is captured once, so every Graph request made by this client
                        // sends the same bearer header.
                        requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", graphToken);
                    }));

                // Only the first page of memberships is read, because NextPageRequest is never
                // followed.
                IUserMemberOfCollectionWithReferencesPage memberOfResult = await graphClient.Me.MemberOf.Request().GetAsync();
                var groups = new List<SSOGroupModel>();
                if (memberOfResult?.CurrentPage != null)
                {
                    foreach (DirectoryObject item in memberOfResult.CurrentPage)
                    {
                        // Directory objects that are not groups, such as roles, are skipped.
                        if (item is Group group)
                        {
                            groups.Add(new SSOGroupModel { SSOProvider = SSOProvider.Microsoft, Name = group.DisplayName, Id = group.Id });
                        }
                    }
                }
                return groups;
            }
            catch (Exception e)
            {
                logger.Error($"Something went wrong when trying to get user groups. Username: {account.Username}",e);
                return new List<SSOGroupModel>();
            }
        }

        /// <summary>
        /// ReadJwtToken decodes the token without checking its signature or lifetime. A malformed
        /// token throws.
        /// </summary>
        public string GetJWTClaimValue(string accessToken, string claim) 
        {
            var handler = new JwtSecurityTokenHandler();
            var jsonToken = handler.ReadJwtToken(accessToken);

            // Returns the first claim of that type. The result is null when the token has no claim
            // of that type.
            var claimValue = jsonToken.Claims.FirstOrDefault(c => c.Type == claim)?.Value;

            return claimValue;
        }
    }
}
