/*
 * Declares a run taking RuleSettings and the previous RuleProcessResult, returning a
 * RuleProcessResult.
 */
namespace ElnoLix.BL.Workflows.Domain
{
    public interface IRuleProcess
    {
        RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult);
    }
}
