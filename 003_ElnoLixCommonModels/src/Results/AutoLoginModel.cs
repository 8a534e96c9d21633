/*
 * Token result extended with an auto-login flag and the SSO provider.
 */
using ElnoLix.Utilities.Enums;

namespace ElnoLix.CommonModels.Results
{
    public class AutoLoginModel : TokenModel
    {
        public bool AutoLogin { get; set; }

        /// <summary>
        /// Builds a new instance on every read, so changing one returned value never affects
        /// another. The token type and error fields stay null.
        /// </summary>
        public static AutoLoginModel Empty
        {
            get
            {
                return new AutoLoginModel
                {
                    AutoLogin = false,
                    AccessToken = string.Empty,
                    RefreshToken = string.Empty,
                    ExpiryDate = null
                };
            }
        }

        /// <summary>
        /// Defaults to None for every new instance, including Empty.
        /// </summary>
        public SSOProvider SSOProvider { get; set; } = SSOProvider.None;
    }
}
