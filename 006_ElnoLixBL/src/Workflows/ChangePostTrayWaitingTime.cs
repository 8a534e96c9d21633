/*
 * Copies the settings' PostTrayWaitingTimeMin onto the result, replacing any earlier value; it
 * derives straight from PreProcessingRuleBase rather than DocumentRuleBase.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class ChangePostTrayWaitingTime : PreProcessingRuleBase
    {
        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            previousResult.PostTrayWaitingTimeMin = settings.PostTrayWaitingTimeMin;
            return previousResult;
        }
    }
}
