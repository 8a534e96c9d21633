/*
 * Turns on OverlayCover, then runs AddCoverFirstPage, which pins ApplyToPages to "1"; both changes
 * remain on the settings object.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class AddCoverOverlayFirstPage : AddCoverFirstPage
    {
        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            settings.OverlayCover = true;

            return base.Run(settings, previousResult);
        }
    }
}
