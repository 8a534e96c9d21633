/*
 * Links a webhook subscription to a post item by integer ids, with a status id and retry count.
 */
namespace ElnoLix.DL.Entities
{
    public class WebhookPostItemRequest
    {
        public int Id { get; set; }
        public int WebhookSubscriptionId { get; set; }
        public int StatusId { get; set; }
        public int Retries { get; set; }
        public int PostItemId { get; set; }
    }
}
