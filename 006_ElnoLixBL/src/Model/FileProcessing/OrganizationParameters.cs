/*
 * Holds organisation data passed to file processing: its package, its auto top-up flag and limits,
 * and its Stripe customer and payment method ids.
 */
using ElnoLix.DL.Entities;

namespace ElnoLix.BL.Model.FileProcessing
{
    public class OrganizationParameters
    {
        public int Id
        {
            get; set;
        }

        public string Name
        {
            get; set;
        }

        /// <summary>
        /// PackageParameters carries the package's data-layer Permission and its type id.
        /// </summary>
        public virtual PackageParameters Package { get; set; }

        public string AccountNumber { get; set; }

        public bool IsAutoTopUpEnabled { get; set; }

        public decimal AutoTopUpLowerLimit { get; set; }

        public decimal AutoTopUpUpperLimit { get; set; }

        public string StripeCustomerId { get; set; }

        public string PaymentMethodId { get; set; }
    }
}
