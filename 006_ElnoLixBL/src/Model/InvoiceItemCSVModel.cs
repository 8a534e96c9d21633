/*
 * Flat record of one invoiced post item, with sender, recipient, print options, prices, account
 * details, team names, cost center and extracted custom data fields.
 */
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using System;
using System.Collections.Generic;

namespace ElnoLix.BL.Model
{
    public class InvoiceItemCSVModel
    {
        public string URN { get; set; }
        public DateTime Submitted { get; set; }
        public string Sender
        {
            get
            {
                // Joins first and last name with one space. string.Format prints null as empty, so
                // a first name alone leaves a trailing space and two nulls give a single space.
                return string.Format("{0} {1}", SenderFirstName, SenderLastName);
            }
        }
        public string SenderFirstName { get; set; }
        public string SenderLastName { get; set; }
        public string Recipient { get; set; }
        public string PostCode { get; set; }
        public bool IsFirstClass { get; set; }
        public bool IsMono { get; set; }
        public bool IsSimplex { get; set; }
        public int? PageCount { get; set; }
        public string Reference { get; set; }
        public decimal FastTrackPrice { get; set; }
        public decimal Cost { get; set; }
        public int StatusId { get; set; }
        public string AccountName { get; set; }
        public string AccountNumber { get; set; }
        /// <summary>
        /// Nullable, so an item can carry no destination code.
        /// </summary>
        public DestinationCode? DestinationCode { get; set; }
        public string AccountOwner { get; set; }
        public IEnumerable<string> Team { get; set; }
        public string CostCenter { get; set; }
        public IEnumerable<PostItemExtractedData> CustomDataFields { get; set; }
    }
}
