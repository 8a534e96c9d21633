/*
 * Sets SecondClass to true on the result; FirstClass is left as it is, so both can end up true.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class SetPostageSecondClass : DocumentRuleBase
    {

        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            previousResult.SecondClass = true;
            return previousResult;
        }
    }
}
