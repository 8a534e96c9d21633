using ElnoLix.CommonModels.Results;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Elnolix.PdfDriver.Common
{
    /// <summary>
    /// Keeps the signed-in user's tokens in token.txt (the file LoginViewModel reads) and renews an
    /// expired access token through v2/Auth/RefreshToken.
    /// </summary>
    public static class TokenManager
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(TokenManager));

        public static string TokenFilePath => Path.Combine(Settings.DataDirectory, "LoginData", Environment.UserName, "token.txt");

        /// <summary>
        /// Writes the model to token.txt. Unless dontChangeStateRememberMe is set, the saved model
        /// is not remembered for automatic login.
        /// </summary>
        public static void SaveTokenModel(AutoLoginModel model, bool dontChangeStateRememberMe)
        {
            if (!dontChangeStateRememberMe)
            {
                model.AutoLogin = false;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(TokenFilePath));
            File.WriteAllText(TokenFilePath, JsonConvert.SerializeObject(model));
        }

        /// <summary>
        /// Returns the given token, or a renewed one when it is the current identity's token and
        /// that has expired. A failed renewal leaves the given token.
        /// </summary>
        public static async Task<string> GetAccessTokenIfExpired(string accessToken)
        {
            AutoLoginModel current = Identity.AutoLoginModel;
            if (current == null || current.AccessToken != accessToken || current.ExpiryDate == null || current.ExpiryDate > DateTime.UtcNow)
            {
                return accessToken;
            }

            var postData = new Dictionary<string, string>
            {
                { "AccessToken", current.AccessToken },
                { "RefreshToken", current.RefreshToken }
            };
            ApiCoreResultModel<AutoLoginModel> result = await Task.Run(() => APICaller.Call<AutoLoginModel>("v2/Auth/RefreshToken", "POST", null, postData)).ConfigureAwait(false);
            if (result.StatusCode != 200 || string.IsNullOrEmpty(result.Data?.AccessToken))
            {
                logger.Info("The expired access token could not be renewed.");
                return accessToken;
            }

            result.Data.AutoLogin = current.AutoLogin;
            SaveTokenModel(result.Data, true);
            Identity.AutoLoginModel = result.Data;
            return result.Data.AccessToken;
        }
    }
}
