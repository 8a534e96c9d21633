/*
 * Checks that AddDefaultProxy gives a WebClient a proxy whose credentials are the very
 * CredentialCache.DefaultNetworkCredentials instance, since Assert.Same compares references.
 */
using System.Net;
using ElnoLix.CommonModels.Extensions;
using Xunit;

namespace ElnoLix.CommonModels.Tests
{
    public class WebClientExtensionsTests
    {
        [Fact]
        public void DefaultProxyUsesTheCurrentUsersCredentials()
        {
            using (var webClient = new WebClient())
            {
                webClient.AddDefaultProxy();

                Assert.Same(CredentialCache.DefaultNetworkCredentials, webClient.Proxy.Credentials);
            }
        }
    }
}
