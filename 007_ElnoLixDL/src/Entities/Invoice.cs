/*
 * Records one issued invoice for an organization: its number, invoice and due dates, item count
 * and amount, with navigation properties to the organization and to the InvoiceConfiguration it
 * references.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class Invoice
    {
        public int Id { get; set; }
        public int InvoiceConfigurationId { get; set; }
        public int OrganizationId { get; set; }
        public string Number { get; set; }
        public DateTime InvoiceDate { get; set; }
        public DateTime DueDate { get; set; }
        public int NumberOfItems { get; set; }
        public decimal Amount { get; set; }
        public DateTime CreatedDate { get; set; }
        public virtual InvoiceConfiguration InvoiceConfiguration { get; set; }
        public virtual Organization Organization { get; set; }
    }
}
