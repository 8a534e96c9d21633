/*
 * Carries a webhook key with its numeric webhook status.
 */
namespace ElnoLix.BL.Model
{
    public class IntentToReceiveModel
    {
        public string WebhookKey { get; set; }
        public int WebhookStatus { get; set; }
    }
}
