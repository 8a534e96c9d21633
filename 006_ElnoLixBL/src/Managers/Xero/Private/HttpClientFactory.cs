/*
 * Hands the Xero client a new HttpClient for every requested name.
 */
using System.Net.Http;

namespace ElnoLix.BL.Managers.Xero.Private
{
    public class HttpClientFactory : IHttpClientFactory
    {
        public HttpClient CreateClient(string name)
        {
            return new HttpClient();
        }
    }
}
