/*
 * Invoice rule pairing a rule type enum with a free-text constraint.
 */
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Model
{
    public class InvoiceRuleModel : BaseModel
    {
        public InvoiceRuleTypes RuleTypeId { get; set; }
        public string Constraint { get; set; }
    }
}
