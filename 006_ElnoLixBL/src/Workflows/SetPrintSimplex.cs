/*
 * Sets Simplex to true on the result and leaves Duplex untouched; settings are not read.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class SetPrintSimplex : DocumentRuleBase
    {

        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            previousResult.Simplex = true;
            return previousResult;
        }
    }
}
