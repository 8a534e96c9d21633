/*
 * Sets IsAddressLocked on the running result and returns that same object; settings are not read.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class LockAdressPosition : DocumentRuleBase
    {

        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            previousResult.IsAddressLocked = true;
            return previousResult;
        }
    }
}
