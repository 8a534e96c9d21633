/*
 * Signs the user in with Microsoft Entra ID through MSAL, using a token cache saved to disk, then
 * exchanges the Microsoft access token for a backend session. A silent path (SSORefreshToken)
 * tries the cached account first, and an interactive path (SSOLogin) shows an embedded sign-in
 * window. Both paths end in SSOUseMSTokenToLogIn. That method reads the user's groups from
 * Microsoft Graph, posts them to the backend and saves the resulting token model. The static
 * IsMicrosoftLogin flag is shared with APICaller, and SignOut reads it to decide whether there is
 * anything to undo.
 */
using log4net;
using Microsoft.Identity.Client.Extensions.Msal;
using Microsoft.Identity.Client;
using Microsoft.Graph;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using ElnoLix.CommonModels.Results;
using ElnoLix.CommonModels.Models;
using Elnolix.PdfDriver.Common;
using System.Configuration;
using System.IO;
using System.Linq;
using ElnoLix.Utilities.Enums;
using System.Windows;
using CyneTro.Views;
using System.Windows.Forms;

namespace Elnolix.PdfDriver.BL
{
    public class MicrosoftSSOManager
    {
        /// <summary>
        /// The configured value is passed as a single scope string. Both silent and interactive
        /// acquisition use it, and the access token they produce is the one the backend receives.
        /// </summary>
        readonly string[] Scopes = new string[] { ConfigurationManager.AppSettings["Scopes"] };
        /// <summary>
        /// Graph is asked for its own token for the same account in GetUserGroups, so the Graph
        /// token and the backend token are separate.
        /// </summary>
        readonly string[] GraphScopes = new string[] { "User.Read", "GroupMember.Read.All" };
        /// <summary>
        /// The cache is kept per Windows user, under the shared data directory in
        /// LoginData/&lt;user name&gt;/msal_cache.bin.
        /// </summary>
        static readonly string CacheFileName = Path.Combine(Settings.DataDirectory, "LoginData", Environment.UserName, "msal_cache.bin");
        static readonly string ClientId = ConfigurationManager.AppSettings["ClientId"];
        static readonly string TenantId = ConfigurationManager.AppSettings["TenantId"];
        static readonly string RedirectUrl = ConfigurationManager.AppSettings["RedirectUrl"];
        /// <summary>
        /// One static client serves every instance, so the cache registered here, the accounts read
        /// at login and the account removed at sign-out all belong to the same client.
        /// </summary>
        static readonly IPublicClientApplication _msalClient = PublicClientApplicationBuilder.Create(ClientId).WithAuthority("https://login.microsoftonline.com/" + TenantId).WithRedirectUri(RedirectUrl).Build();
        static readonly ILog logger = LogManager.GetLogger(typeof(MicrosoftSSOManager));
        /// <summary>
        /// APICaller reads this flag and skips TokenManager refresh while it is true. It is set
        /// when a backend SSO login starts and cleared on a non-200 reply or after a confirmed
        /// sign-out.
        /// </summary>
        public static bool IsMicrosoftLogin = false;

        public async Task RegisterCacheAsync()
        {
            var fileName = Path.GetFileName(CacheFileName);
            var directoryPath = Path.GetDirectoryName(CacheFileName);
            var storageProps = new StorageCreationPropertiesBuilder(fileName, directoryPath)
                              .Build();

            MsalCacheHelper helper;
            // Binds the client's in-memory user token cache to the file, so accounts from earlier
            // runs become visible to GetAccountsAsync.
            helper = await MsalCacheHelper.CreateAsync(storageProps);
            helper.RegisterCache(_msalClient.UserTokenCache);
        }

        public async Task<AuthenticationResult> GetTokenFromCacheAsync()
        {
            await RegisterCacheAsync();
            var accounts = (await _msalClient.GetAccountsAsync());

            // Only the first cached account is tried; any others are ignored.
            IAccount account = accounts.FirstOrDefault();

            if (account != null)
            {
                logger.Info($"Found cached account {account.Username}, attempting silent token acquisition.");

                try
                {
                    // acquire token silent
                    return await _msalClient.AcquireTokenSilent(Scopes, account).ExecuteAsync();
                }
                catch (MsalUiRequiredException)
                {
                    // Only MsalUiRequiredException is absorbed here; any other failure propagates
                    // to the caller.
                    logger.Info($"Silent token acquisition failed for account {account.Username}, interactive login is required.");
                }
            }

            // A null result tells the caller that an interactive login is needed.
            return null;
        }

        public async Task<AuthenticationResult> GetNewLoginTokeAsync()
        {
            // Existing tokens are null or failed to refresh, so we need user to interactive login
            return await _msalClient.AcquireTokenInteractive(Scopes).WithUseEmbeddedWebView(true).WithPrompt(Prompt.SelectAccount).ExecuteAsync();
        }

        public async Task<bool> SSORefreshToken()
        {
            var ssoTokenResult = await GetTokenFromCacheAsync();

            // The backend exchange runs only when silent acquisition returned a token. If that
            // exchange throws, the exception propagates rather than returning false.
            return ssoTokenResult != null && !string.IsNullOrEmpty(await SSOUseMSTokenToLogIn(ssoTokenResult));
        }

        public async Task<string> SSOLogin()
        {
            var ssoTokenResult = await GetNewLoginTokeAsync();
            return await SSOUseMSTokenToLogIn(ssoTokenResult);
        }

        private async Task<string> SSOUseMSTokenToLogIn(AuthenticationResult ssoTokenResult)
        {
            try
            {
                // Setting the flag first makes APICaller.AsyncCall send the Microsoft token
                // unchanged instead of passing it through TokenManager.
                IsMicrosoftLogin = true;
                var accessToken = ssoTokenResult.AccessToken;
                var ssoGroups = await GetUserGroups(ssoTokenResult.Account, _msalClient).ConfigureAwait(false);

                var result = await APICaller.AsyncCall<SSOLoginResult>("v2/Auth/LoginSSO", "POST", accessToken, new
                {
                    SSOGroups = ssoGroups,
                });

                // A 500 reply and any other non-200 reply get different messages, but the catch
                // below replaces both.
                if (result.StatusCode == 500)
                {
                    IsMicrosoftLogin = false;
                    throw new Exception("An unknown error occurred. Please try again.");
                }

                if (result.StatusCode != 200)
                {
                    IsMicrosoftLogin = false;
                    throw new Exception("Invalid login credentials");
                }

                // AutoLogin is false, and the expiry is MSAL's UTC expiry of the Microsoft token
                // rather than a backend value.
                var tokenModel = new AutoLoginModel();
                tokenModel.AccessToken = accessToken;
                tokenModel.AutoLogin = false;
                tokenModel.SSOProvider = SSOProvider.Microsoft;
                tokenModel.ExpiryDate = ssoTokenResult.ExpiresOn.UtcDateTime;
                // Saves the model and makes it the process-wide identity, so later API calls can
                // use the same token.
                TokenManager.SaveTokenModel(tokenModel, dontChangeStateRememberMe: true);
                Common.Identity.AutoLoginModel = tokenModel;

                return accessToken;
            }
            catch (Exception ex)
            {
                logger.Error("Invalid login credentials", ex);
                // Every failure, including the two thrown above, reaches callers as the same
                // generic message; the original exception is only logged.
                throw new Exception("Invalid login credentials");
            }
        }

        /// <summary>
        /// This method calls the MS Graph API and gets the azure-ad groups of the user
        /// </summary>
        /// <param name="account">The account of the user who completed SSO</param>
        /// <param name="msalClient">The client used to acquire the Graph access token</param>
        /// <returns></returns>
        private async Task<List<SSOGroupModel>> GetUserGroups(IAccount account, IPublicClientApplication msalClient)
        {
            try
            {
                // Reuses the signed-in account from the shared cache, so no UI is shown. If
                // consent for the Graph scopes is missing, this throws and falls into the catch.
                var result = await msalClient.AcquireTokenSilent(GraphScopes, account)
                      .ExecuteAsync().ConfigureAwait(false);

                string graphToken = result.AccessToken;

                var graphClient = new GraphServiceClient(
                    new DelegateAuthenticationProvider(async (requestMessage) =>
                    {
                        requestMessage.Headers.Authorization =
                            new AuthenticationHeaderValue("Bearer", graphToken);
                    }));

                var groups = await graphClient.Me.MemberOf
                    .Request()
                    .GetAsync()
                    .ConfigureAwait(false);

                var ssoGroups = new List<SSOGroupModel>();

                // Only the first page of memberOf results is read. Entries that are not groups,
                // such as directory roles, are skipped.
                if (groups?.CurrentPage != null)
                {
                    foreach (var group in groups.CurrentPage)
                    {
                        if (group is Microsoft.Graph.Group g)
                        {
                            ssoGroups.Add(new SSOGroupModel
                            {
                                SSOProvider = SSOProvider.Microsoft,
                                Name = g.DisplayName,
                                Id = g.Id
                            });
                        }

                    }
                }

                return ssoGroups;
            }
            catch (System.Exception ex)
            {
                logger.Error($"Something went wrong when trying to get user groups. Username: {account.Username}", ex);
                // A Graph failure does not block login; the backend simply receives an empty group
                // list.
                return new List<SSOGroupModel>();
            }
        }

        public void SignOut()
        {
            // Does nothing unless the current session came from SSO.
            if (IsMicrosoftLogin)
            {
                // Runs on the UI dispatcher because it creates and shows WPF and WinForms windows.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    var dialog = new SignOutDialog
                    {
                        Owner = System.Windows.Application.Current?.MainWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    };

                    // If the dialog is cancelled or closed, the cache and the flag stay as they
                    // are.
                    if (dialog.ShowDialog() != true)
                    {
                        return;
                    }

                    if (!dialog.RememberMe)
                    {
                        // Removing the cached account means the next GetTokenFromCacheAsync finds
                        // none and returns null, which forces interactive login.
                        var accounts = _msalClient.GetAccountsAsync().Result;
                        _msalClient.RemoveAsync(accounts.FirstOrDefault()).Wait();

                        // Loads the tenant's logout endpoint in a modal browser form so the web
                        // sign-in session ends along with the local cache entry.
                        string logoutURL = "https://login.microsoftonline.com/" + TenantId + "/oauth2/v2.0/logout";
                        var webBrowser = new System.Windows.Forms.WebBrowser();
                        webBrowser.ScriptErrorsSuppressed = true;
                        webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;

                        Form frm = new Form();
                        frm.Width = 450;
                        frm.Height = 650;
                        frm.Text = "Signing out...";
                        frm.StartPosition = FormStartPosition.CenterScreen;
                        frm.Controls.Add(webBrowser);
                        webBrowser.Navigate(logoutURL);
                        frm.ShowDialog();
                    }

                    // The flag is cleared after any confirmed sign-out, whether or not the account
                    // was kept for next time.
                    IsMicrosoftLogin = false;
                });
            }
        }
    }
}
