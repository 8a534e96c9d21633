/*
 * Describes a document rule as trigger conditions joined by one logical operator, together with
 * the actions it carries and the organisation it belongs to.
 */
using ElnoLix.Utilities.Enums;
using System.Collections.Generic;

namespace ElnoLix.BL.Model.FileProcessing
{
    public class DocumentRuleParameter
    {
        public int Id { get; set; }

        public virtual List<RuleActionModel> Actions { get; set; }

        public LogicalOperators LogicalOperator { get; set; }

        public virtual List<TriggerConditionModel> TriggerConditions { get; set; }

        public OrganisationParameter Organization { get; set; }
    }
}
