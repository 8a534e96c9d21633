/*
 * Sets Color to true on the result and leaves Mono untouched; settings are not read.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class SetPrintColor : DocumentRuleBase
    {

        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            previousResult.Color = true;
            return previousResult;
        }
    }
}
