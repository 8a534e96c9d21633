/*
 * Replaces the result's Whitezone with a new zone built from the settings' X, Y, Height and Width,
 * discarding any zone set by an earlier rule.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class SetWhitezone : DocumentRuleBase
    {

        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            previousResult.Whitezone = new RuleZone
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
