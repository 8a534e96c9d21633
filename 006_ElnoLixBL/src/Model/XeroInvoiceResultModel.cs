/*
 * Reports a Xero invoice result: a success flag and error text, plus the invoice number, contact
 * and account, tax type, branding theme, invoice and due dates, and amount.
 */
using System;

namespace ElnoLix.BL.Model
{
    public class XeroInvoiceResultModel
    {
        public bool Success { get; set; }
        public string Error { get; set; }
        public string InvoiceNumber { get; set; }
        public string ContactName { get; set; }
        public string AccountNumber { get; set; }
        public string TaxType { get; set; }
        public string BrandingTheme { get; set; }
        /// <summary>
        /// Non-nullable dates, so they read as DateTime.MinValue when unset, for example on a
        /// failed result.
        /// </summary>
        public DateTime InvoiceDate { get; set; }
        public DateTime DueDate { get; set; }
        public decimal Amount { get; set; }
    }
}
