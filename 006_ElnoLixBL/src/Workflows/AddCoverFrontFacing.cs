/*
 * Sets ApplyToPages to the "F" selector, which GetPagesFromSetting interprets, then runs AddCover;
 * settings stay modified after the call.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class AddCoverFrontFacing : AddCover
    {
        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            settings.ApplyToPages = "F";

            return base.Run(settings, previousResult);
        }
    }
}
