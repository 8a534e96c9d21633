/*
 * Only sets CustomStock to true on the running result; settings are not read.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class TagCustomStock : DocumentRuleBase
    {

        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            previousResult.CustomStock = true;
            return previousResult;
        }
    }
}
