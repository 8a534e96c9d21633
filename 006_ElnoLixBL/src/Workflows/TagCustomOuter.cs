/*
 * Copies CustomOuterName from settings onto the result, replacing any earlier value.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class TagCustomOuter : DocumentRuleBase
    {
        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            previousResult.CustomOuterName = settings.CustomOuterName;
            return previousResult;
        }
    }
}
