/*
 * One invoicing rule: a rule type from InvoiceRuleTypes and a constraint string, with creation and
 * update times.
 */
using System;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.DL.Entities
{
    public class InvoiceRule
    {
        public int Id { get; set; }
        public InvoiceRuleTypes RuleTypeId { get; set; }
        public string Constraint { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
