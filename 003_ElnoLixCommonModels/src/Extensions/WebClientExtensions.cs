/*
 * Points a WebClient at the operating system's configured proxy and has it authenticate to that
 * proxy with the current user's default network credentials.
 */
using System.Net;

namespace ElnoLix.CommonModels.Extensions
{
    public static class WebClientExtensions
    {
        public static void AddDefaultProxy(this WebClient webClient)
        {
            var defaultProxy = WebRequest.GetSystemWebProxy();
            defaultProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            webClient.Proxy = defaultProxy;
        }
    }
}
