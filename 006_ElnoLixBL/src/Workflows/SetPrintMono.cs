/*
 * Sets Mono to true on the result and leaves Color untouched; settings are not read.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class SetPrintMono : DocumentRuleBase
    {

        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            previousResult.Mono = true;
            return previousResult;
        }
    }
}
