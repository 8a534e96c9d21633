/*
 * Sets Duplex to true on the result and leaves Simplex untouched; settings are not read.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class SetPrintDuplex : DocumentRuleBase
    {

        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            previousResult.Duplex = true;
            return previousResult;
        }
    }
}
