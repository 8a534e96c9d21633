/*
 * Sets BreTag and copies AttachmentWeight into BreEnvelopeWeight, plus the InsertTypeCode.
 * TagOfflineInsert writes the same InsertTypeCode, so whichever rule runs later wins.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class TagBre : DocumentRuleBase
    {
        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            previousResult.BreTag = true;
            previousResult.BreEnvelopeWeight = settings.AttachmentWeight;
            previousResult.InsertTypeCode = settings.InsertTypeCode;
            return previousResult;
        }
    }
}
