/*
 * Token response holding access and refresh tokens, the token type, error text with its
 * description, and an optional expiry.
 */
using System;

namespace ElnoLix.CommonModels.Results
{
    public class TokenModel
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public string Token_type { get; set; }

        public string Error { get; set; }

        public string Error_description { get; set; }

        public DateTime? ExpiryDate { get; set; }
    }
}
