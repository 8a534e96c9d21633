using ElnoLix.DL;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using System.Linq;

namespace ElnoLix.BL.Managers
{
    /// <summary>
    /// Queues the webhook call that tells an organisation's active post-item subscription about an
    /// item's new status; the caller adds the request to its own context.
    /// </summary>
    public class WebhooksManager
    {
        /// <summary>
        /// The request for the item, or null when the organisation has no active post-item subscription.
        /// </summary>
        public WebhookPostItemRequest CreateWebhookRequest(ElnoLixContext db, PostItemBase item, PostStatusTypes status, int organizationId)
        {
            var subscription = db.WebhookSubscriptions.FirstOrDefault(x => x.OrganizationId == organizationId &&
                x.StatusId == (int)WebhookSubscriptionStatusTypes.OK && x.WebhookTypeId == (int)WebhookTypes.PostItem);
            if (subscription == null)
            {
                return null;
            }

            return new WebhookPostItemRequest
            {
                WebhookSubscriptionId = subscription.Id,
                StatusId = (int)WebhookRequestTypes.Pending,
                Retries = 0,
                PostItemId = item.Id
            };
        }
    }
}
