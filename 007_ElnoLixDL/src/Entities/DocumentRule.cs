/*
 * Stored rule of one organization and product category, with code, deletion flag, enums,
 * department string, users, trigger conditions, actions and times. Items link to rules only
 * through the join tables set in ElnoLixContext.OnModelCreating; the rule holds no collection of
 * them.
 */
using System;
using System.Collections.Generic;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.DL.Entities
{
    public class DocumentRule
    {
        public int Id { get; set; }
        public string RuleCode { get; set; }
        public bool IsDeleted { get; set; }
        public int OrganizationId { get; set; }
        public virtual Organization Organization { get; set; }
        public int ProductCategoryId { get; set; }
        public virtual ProductCategory ProductCategory { get; set; }
        public ApplyTo ApplyTo { get; set; }
        public LogicalOperators LogicalOperator { get; set; }
        public string RuleDepartments { get; set; }
        public virtual ICollection<DocumentRuleUsers> RuleUsers { get; set; }
        public virtual ICollection<TriggerCondition> TriggerConditions { get; set; }
        public virtual ICollection<RuleAction> Actions { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
