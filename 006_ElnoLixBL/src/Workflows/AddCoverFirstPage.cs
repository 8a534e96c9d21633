/*
 * Pins ApplyToPages to "1" before running AddCover; the change is made on the caller's settings
 * object and stays after the call.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class AddCoverFirstPage : AddCover
    {
        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            settings.ApplyToPages = "1";

            return base.Run(settings, previousResult);
        }
    }
}
