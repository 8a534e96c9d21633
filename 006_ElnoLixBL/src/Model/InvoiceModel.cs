/*
 * One issued invoice: its number, item count and amount, the invoice and due dates, and links to
 * the organization and the invoice configuration, each held as an id plus a virtual reference.
 */
using System;

namespace ElnoLix.BL.Model
{
    public class InvoiceModel
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public int NumberOfItems { get; set; }
        public int OrganizationId { get; set; }
        public virtual OrganizationModel Organization { get; set; }
        public int InvoiceConfigurationId { get; set; }
        public virtual InvoiceConfigurationModel InvoiceConfiguration { get; set; }
        public DateTime InvoiceDate { get; set; }
        public DateTime DueDate { get; set; }
        public decimal Amount { get; set; }
    }
}
