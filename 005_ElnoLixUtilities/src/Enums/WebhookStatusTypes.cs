using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Webhook subscription and request statuses under the names the status manager uses.
    /// </summary>
    public enum WebhookStatusTypes
    {
        Active = WebhookSubscriptionStatusTypes.OK
    }

    public enum WebhookRequestStatusTypes
    {
        Requested = WebhookRequestTypes.Pending
    }
}
