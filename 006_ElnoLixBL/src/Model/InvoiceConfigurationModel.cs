/*
 * Per-organization invoicing setup with the invoicing day, frequency and payment terms as enums
 * and the next invoice date. It also holds account code, tax type, branding theme, an email,
 * default and deleted flags, and a collection of invoice rules.
 */
using System;
using System.Collections.Generic;
using ElnoLix.Utilities;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;

namespace ElnoLix.BL.Model
{
    public class InvoiceConfigurationModel : BaseModel
    {
        public bool IsDeleted { get; set; }
        
        public int OrganizationId { get; set; }
        public virtual OrganizationModel Organization { get; set; }
        public string CompanyName { get; set; }
        public WeekDays DayOfInvoice { get; set; }
        public Frequencies Frequency { get; set; }
        public PaymentTerms PaymentTerms { get; set; }
        public DateTime NextInvoiceDate { get; set; }
        public string AccountCode { get; set; }
        public string TaxType { get; set; }
        public string BrandingTheme { get; set; }
        public bool Default { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Not created here, so Rules is null until assigned.
        /// </summary>
        public virtual ICollection<InvoiceRuleModel> Rules { get; set; }
    }
}
