/*
 * WebhookModel carries a URN, an integer status and creation and update timestamps.
 * WebhookModelClearSend extends it with a certified flag and an optional certification date.
 */
using System;

namespace ElnoLix.BL.Model
{
    public class WebhookModel
    {
        public string URN { get; set; }
        public int Status { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }

    public class WebhookModelClearSend : WebhookModel
    {
        public bool IsClearSendCertified { get; set; }
        public Nullable<DateTime> ClearSendCertifiedDate { get; set; }
    }
}
