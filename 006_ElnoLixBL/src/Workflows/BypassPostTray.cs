/*
 * Only sets BypassPostTray to true on the running result and returns that same object; settings
 * are not read.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class BypassPostTray : DocumentRuleBase
    {
        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            previousResult.BypassPostTray = true;

            return previousResult;
        }
    }
}
