/*
 * Describes a stored payment card as display strings, plus a flag that marks the user's default
 * method.
 */
namespace ElnoLix.CommonModels.Models
{
    public class PaymentMethodModel
    {
        public string Id { get; set; }
        public string CardNumber { get; set; }
        public string CardType { get; set; }
        public string ExpiryDate { get; set; }
        public string FriendlyName { get; set; }
        public bool IsDefault { get; set; }
    }
}
