/*
 * Turns on OverlayCover, then runs AddCoverFrontFacing, which sets ApplyToPages to "F"; both
 * changes remain on the settings object.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class AddCoverOverlayFrontFacing : AddCoverFrontFacing
    {
        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            settings.OverlayCover = true;

            return base.Run(settings, previousResult);
        }
    }
}
