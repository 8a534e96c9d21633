/*
 * Payment intent data with a text form meant for logs.
 */
namespace ElnoLix.CommonModels.Models
{
    public class PaymentIntentModel
    {
        public string Id { get; set; }
        public string PaymentMethodId { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public decimal Amount { get; set; }
        public string ClientSecret { get; set; }
        /// <summary>
        /// Formats every field but prints a non-empty ClientSecret as "***". A null or empty secret
        /// is passed through, and string.Format renders it as empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("PaymentIntentModel: Id={0}, PaymentMethodId={1}, Description={2}, Status={3}, Amount={4}, ClientSecret={5}", Id, PaymentMethodId, Description, Status, Amount, string.IsNullOrEmpty(ClientSecret) ? ClientSecret : "***");
        }
    }
}
