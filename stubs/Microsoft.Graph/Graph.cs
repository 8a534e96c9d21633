// Stand-in for the Microsoft Graph client library (v4 request-builder shape). Microsoft.Graph 4.54.0 is served
// here but the Microsoft.Graph.Core 2.x it is built on is not, so it can't compile. Only the members the desktop
// apps call: GET me/memberOf (first page) with the caller's authentication provider, sent through HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    /// <summary>
    /// Walks Me, then MemberOf, to build the request URL from BaseUrl. GetAsync lets the caller's
    /// provider authenticate the request, sends it with a new HttpClient, and turns the JSON value
    /// array into a page: a Group for each group entry and a plain DirectoryObject for every other
    /// entry.
    /// </summary>
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly Func<HttpRequestMessage, Task> authenticate;
        public DelegateAuthenticationProvider(Func<HttpRequestMessage, Task> authenticate) { this.authenticate = authenticate; }
        public Task AuthenticateRequestAsync(HttpRequestMessage request) => authenticate(request);
    }

    public class GraphServiceClient
    {
        public GraphServiceClient(IAuthenticationProvider authenticationProvider)
        {
            AuthenticationProvider = authenticationProvider;
        }

        public string BaseUrl { get; set; } = "https://graph.microsoft.com/v1.0";
        public IAuthenticationProvider AuthenticationProvider { get; }
        public UserRequestBuilder Me => new UserRequestBuilder(this, BaseUrl + "/me");
    }

    public class UserRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string url;
        internal UserRequestBuilder(GraphServiceClient client, string url) { this.client = client; this.url = url; }
        public UserMemberOfCollectionWithReferencesRequestBuilder MemberOf => new UserMemberOfCollectionWithReferencesRequestBuilder(client, url + "/memberOf");
    }

    public class UserMemberOfCollectionWithReferencesRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string url;
        internal UserMemberOfCollectionWithReferencesRequestBuilder(GraphServiceClient client, string url) { this.client = client; this.url = url; }
        public UserMemberOfCollectionWithReferencesRequest Request() => new UserMemberOfCollectionWithReferencesRequest(client, url);
    }

    public class UserMemberOfCollectionWithReferencesRequest
    {
        private readonly GraphServiceClient client;
        private readonly string url;
        internal UserMemberOfCollectionWithReferencesRequest(GraphServiceClient client, string url) { this.client = client; this.url = url; }

        public async Task<IUserMemberOfCollectionWithReferencesPage> GetAsync()
        {
            using (var http = new HttpClient())
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                await client.AuthenticationProvider.AuthenticateRequestAsync(request).ConfigureAwait(false);
                var response = await http.SendAsync(request).ConfigureAwait(false);
                // A failed status throws HttpRequestException here, where the Graph library throws
                // ServiceException.
                response.EnsureSuccessStatusCode();
                var body = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                var page = new UserMemberOfCollectionWithReferencesPage();
                foreach (var item in body["value"] ?? new JArray())
                {
                    page.CurrentPage.Add((string)item["@odata.type"] == "#microsoft.graph.group"
                        ? new Group { Id = (string)item["id"], DisplayName = (string)item["displayName"] }
                        : new DirectoryObject { Id = (string)item["id"] });
                }
                return page;
            }
        }
    }

    public interface IUserMemberOfCollectionWithReferencesPage
    {
        IList<DirectoryObject> CurrentPage { get; }
    }

    public class UserMemberOfCollectionWithReferencesPage : IUserMemberOfCollectionWithReferencesPage
    {
        public IList<DirectoryObject> CurrentPage { get; } = new List<DirectoryObject>();
    }

    public class DirectoryObject
    {
        public string Id { get; set; }
    }

    public class Group : DirectoryObject
    {
        public string DisplayName { get; set; }
    }
}
