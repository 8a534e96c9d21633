/*
 * Holds one organization's invoicing settings: the weekday and frequency of invoicing, payment
 * terms, account code, tax type, a branding theme, a recipient email and the next invoice date,
 * with a collection of InvoiceRule entries.
 */
using System;
using System.Collections.Generic;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.DL.Entities
{
    public class InvoiceConfiguration
    {
        public int Id { get; set; }
        public int OrganizationId { get; set; }
        public virtual Organization Organization { get; set; }
        public string CompanyName { get; set; }
        /// <summary>
        /// DayOfWeek is the System enum, Sunday through Saturday.
        /// </summary>
        public DayOfWeek DayOfInvoice { get; set; }
        public Frequencies Frequency { get; set; }
        public PaymentTerms PaymentTerms { get; set; }
        public string AccountCode { get; set; }
        public string TaxType { get; set; }
        public string BrandingTheme { get; set; }
        /// <summary>
        /// Default and IsDeleted are separate flags that can each be set on their own.
        /// </summary>
        public bool Default { get; set; }
        public bool IsDeleted { get; set; }
        public string Email { get; set; }
        public DateTime NextInvoiceDate { get; set; }
        public virtual ICollection<InvoiceRule> Rules { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
