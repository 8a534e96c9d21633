/*
 * Only sets the PAFAddressChecker flag on the running result and returns it; settings are not
 * read.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class PAFAddressChecker : DocumentRuleBase
    {

        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            previousResult.PAFAddressChecker = true;
            return previousResult;
        }
    }
}
