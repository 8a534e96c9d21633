/*
 * Replaces the result's Watchzone with a new zone built from the settings' X, Y, Height and Width,
 * discarding any zone set by an earlier rule.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class SetWatchzone : DocumentRuleBase
    {

        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            previousResult.Watchzone = new RuleZone
            {
                X = settings.X,
                Y = settings.Y,
                Height = settings.Height,
                Width = settings.Width
            };
            return previousResult;
        }
    }
}
