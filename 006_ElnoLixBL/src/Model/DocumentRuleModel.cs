/*
 * Describes a document rule for one organization and one product category: the users and
 * departments it targets, the trigger conditions it holds, the logical operator that joins them,
 * and the actions it carries. It extends BaseModel and keeps both the foreign-key ids and their
 * entity objects.
 */
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using System.Collections.Generic;

namespace ElnoLix.BL.Model
{
    public class DocumentRuleModel : BaseModel
    {
        public List<DocumentRuleUsersModel> RuleUsers { get; set; }
        /// <summary>
        /// Departments are held as plain strings, while users are held as id-and-profile pairs.
        /// </summary>
        public List<string> RuleDepartments { get; set; }
        public int OrganizationId { get; set; }
        public Organization Organization { get; set; }
        public int ProductCategoryId { get; set; }
        public ProductCategory ProductCategory { get; set; }
        public string RuleCode { get; set; }
        public ApplyTo ApplyTo { get; set; }
        public virtual List<RuleActionModel> Actions { get; set; }
        public LogicalOperators LogicalOperator { get; set; }
        public virtual List<TriggerConditionModel> TriggerConditions { get; set; }
    }
}
