/*
 * Sets FirstClass to true on the result; SecondClass is left as it is, so both can end up true.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class SetPostageFirstClass : DocumentRuleBase
    {

        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            previousResult.FirstClass = true;
            return previousResult;
        }
    }
}
