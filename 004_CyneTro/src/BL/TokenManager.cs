/*
 * Caches and persists the signed-in user's token model, and renews the access token once
 * Identity.ExpiryDate has passed. Callers go through GetAccessTokenIfExpired, or through
 * RefreshAccessTokenIfExpired for the current Identity.Token. A semaphore lets one renewal run at
 * a time; callers that were waiting reuse its result. A renewal either posts the saved refresh
 * token to the server or uses MSAL's silent acquisition. Either way the new model is written to
 * disk through SaveTokenModel before Identity and the cached "User" profile are updated.
 */
using CyneTro.MemoryCacheProviders;
using CyneTro.MemoryCacheProviders.Models;
using ElnoLix.CommonModels.Results;
using ElnoLix.Utilities.Enums;
using log4net;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyneTro.BL
{
    /// <summary>
    /// Keeps the signed-in user's tokens in token.txt (read by LoginManager.LoginIfTokenExists) and
    /// renews the access token once Identity.ExpiryDate has passed.
    /// </summary>
    static class TokenManager
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(TokenManager));
        /// <summary>
        /// One permit, so at most one renewal runs at a time; the second IsExpired check inside the
        /// lock relies on this.
        /// </summary>
        private static readonly SemaphoreSlim refreshLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Last saved model, so RenewToken need not read the file; while it is null, RenewToken
        /// falls back to token.txt.
        /// </summary>
        private static AutoLoginModel tokenModel;

        static string TokenFilePath => Path.Combine(Setting.DataDirectory, "LoginData", Environment.UserName, "token.txt");

        public static void SaveTokenModel(AutoLoginModel model, bool autoLogin)
        {
            // Overwrites the model's own flag, so the caller's argument decides whether the saved
            // tokens are marked for automatic login.
            model.AutoLogin = autoLogin;
            tokenModel = model;
            Directory.CreateDirectory(Path.GetDirectoryName(TokenFilePath));
            File.WriteAllText(TokenFilePath, JsonConvert.SerializeObject(model));
        }

        /// <summary>
        /// The renewed token is discarded here; only the updates to Identity and the cached user
        /// matter.
        /// </summary>
        public static async Task RefreshAccessTokenIfExpired()
        {
            await GetAccessTokenIfExpired(Identity.Token, LoginManager.IsMicrosoftLogin).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the token unchanged while Identity.ExpiryDate lies ahead, otherwise a renewed one:
        /// Microsoft sign-ins through MSAL's silent call, others through v2/Auth/RefreshToken. Returns
        /// null when the renewal fails.
        /// </summary>
        public static async Task<string> GetAccessTokenIfExpired(string token, bool isMicrosoftLogin)
        {
            // Fast path without the lock; here the caller's own token comes back, not
            // Identity.Token.
            if (!IsExpired()) return token;

            await refreshLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // Another caller may have renewed it while this one waited.
                if (!IsExpired()) return Identity.Token;

                AutoLoginModel renewed = isMicrosoftLogin ? await RenewMicrosoftToken().ConfigureAwait(false) : await RenewToken().ConfigureAwait(false);
                // A failed renewal returns null and leaves Identity unchanged, so the next call
                // tries again.
                if (renewed == null) return null;

                Identity.Token = renewed.AccessToken;
                Identity.ExpiryDate = renewed.ExpiryDate;
                var user = MemoryCacheProvider.Get<UserProfile>("User");
                if (user != null)
                {
                    user.AccessToken = renewed.AccessToken;
                    // The profile is cached again for 24 hours, keeping its token in step with
                    // Identity.Token.
                    MemoryCacheProvider.Set("User", user, TimeSpan.FromHours(24));
                }
                return renewed.AccessToken;
            }
            catch (Exception ex)
            {
                // Exceptions from either renewal path end here; finally still releases the lock.
                logger.Error("Something went wrong when trying to refresh the access token.", ex);
                return null;
            }
            finally
            {
                refreshLock.Release();
            }
        }

        private static bool IsExpired()
        {
            // With no expiry date the token never counts as expired. Because of <=, a token
            // expiring at 10:00 UTC counts as expired at exactly 10:00.
            return Identity.ExpiryDate.HasValue && Identity.ExpiryDate.Value <= DateTime.UtcNow;
        }

        private static async Task<AutoLoginModel> RenewToken()
        {
            AutoLoginModel saved = tokenModel;
            if (saved == null && File.Exists(TokenFilePath))
            {
                saved = JsonConvert.DeserializeObject<AutoLoginModel>(File.ReadAllText(TokenFilePath));
            }
            // Without a refresh token there is nothing to send, so the renewal fails with null.
            if (string.IsNullOrEmpty(saved?.RefreshToken)) return null;

            var input = new Dictionary<string, string> { { "AccessToken", saved.AccessToken }, { "RefreshToken", saved.RefreshToken } };
            ApiCoreResultModel<AutoLoginModel> result = await APICaller.AsyncCall<AutoLoginModel>("v2/Auth/RefreshToken", "POST", null, input, false).ConfigureAwait(false);
            if (result.StatusCode != 200 || result.Data == null)
            {
                logger.Warn("The access token could not be refreshed.");
                return null;
            }

            // The new model keeps the previous model's AutoLogin choice.
            SaveTokenModel(result.Data, saved.AutoLogin);
            return result.Data;
        }

        private static async Task<AutoLoginModel> RenewMicrosoftToken()
        {
            IAccount account = (await LoginManager.MSALClient.GetAccountsAsync().ConfigureAwait(false)).FirstOrDefault();
            // Without a cached MSAL account no silent renewal is possible.
            if (account == null) return null;

            AuthenticationResult result = await LoginManager.MSALClient.AcquireTokenSilent(LoginManager.MSSSOScopes, account).ExecuteAsync().ConfigureAwait(false);
            // ExpiresOn is taken as UTC to match the comparison in IsExpired; the model carries no
            // refresh token.
            var model = new AutoLoginModel { AccessToken = result.AccessToken, ExpiryDate = result.ExpiresOn.UtcDateTime, SSOProvider = SSOProvider.Microsoft };
            // Saved with automatic login turned off.
            SaveTokenModel(model, false);
            return model;
        }
    }
}
