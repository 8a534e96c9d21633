/*
 * Empty abstract base marking rules of the post-processing kind; Run comes from RuleBase.
 */
namespace ElnoLix.BL.Workflows.Domain
{
    public abstract class PostProcessingRuleBase : RuleBase
    {
    }
}
