/*
 * An organization's webhook subscription, with status and webhook type held as integer ids.
 */
namespace ElnoLix.DL.Entities
{
    public class WebhookSubscription
    {
        public int Id { get; set; }
        public int OrganizationId { get; set; }
        public int StatusId { get; set; }
        public int WebhookTypeId { get; set; }
    }
}
