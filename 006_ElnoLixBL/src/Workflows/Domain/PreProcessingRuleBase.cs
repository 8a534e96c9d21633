/*
 * Empty abstract base for pre-processing rules, including DocumentRuleBase; Run comes from
 * RuleBase.
 */
namespace ElnoLix.BL.Workflows.Domain
{
    public abstract class PreProcessingRuleBase : RuleBase
    {
    }
}
