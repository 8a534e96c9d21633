/*
 * In-memory cache of Xero tokens keyed by Xero user id. GetAccessTokenAsync returns null for an
 * unknown user. Otherwise it passes the stored token through the client's
 * GetCurrentValidTokenAsync and writes the returned token back, so the next call starts from it.
 */
namespace ElnoLix.BL.Stores
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Xero.NetStandard.OAuth2.Client;
    using Xero.NetStandard.OAuth2.Token;

    public class MemoryTokenStore
    {
        private readonly Dictionary<string, IXeroToken> _tokens;

        private readonly IXeroClient _xeroClient;

        public MemoryTokenStore(IXeroClient xeroClient)
        {
            _xeroClient = xeroClient;
            _tokens = new Dictionary<string, IXeroToken>();
        }

        public async Task<IXeroToken> GetAccessTokenAsync(string xeroUserId)
        {
            if (!_tokens.ContainsKey(xeroUserId)) return null;

            var token = _tokens[xeroUserId];
            token = await _xeroClient.GetCurrentValidTokenAsync(token);

            // set the token to in-memory HashMap cache
            SetToken(xeroUserId, token);
            return token;
        }

        public void SetToken(string xeroUserId, IXeroToken xeroToken)
        {
            // Assigning through the indexer adds a new user or overwrites the existing token.
            _tokens[xeroUserId] = xeroToken;
        }
    }
}
