// Stands in for Slack.Webhooks (a client for Slack's incoming webhooks): the message is posted as JSON to the webhook
// URL the client is given.
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Slack.Webhooks
{
    public class SlackMessage
    {
        [JsonProperty("text")] public string Text { get; set; }
        [JsonProperty("icon_emoji", NullValueHandling = NullValueHandling.Ignore)] public string IconEmoji { get; set; }
        [JsonProperty("channel", NullValueHandling = NullValueHandling.Ignore)] public string Channel { get; set; }
        [JsonProperty("username", NullValueHandling = NullValueHandling.Ignore)] public string Username { get; set; }
    }

    public interface ISlackClient
    {
        Task<bool> PostAsync(SlackMessage slackMessage);
    }

    public class SlackClient : ISlackClient
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly string webhookUrl;

        public SlackClient(string webhookUrl)
        {
            this.webhookUrl = webhookUrl;
        }

        /// <summary>True when the webhook accepted the message.</summary>
        public async Task<bool> PostAsync(SlackMessage slackMessage)
        {
            var content = new StringContent(JsonConvert.SerializeObject(slackMessage), Encoding.UTF8, "application/json");
            using (var response = await Http.PostAsync(webhookUrl, content).ConfigureAwait(false))
                return response.IsSuccessStatusCode;
        }
    }
}
