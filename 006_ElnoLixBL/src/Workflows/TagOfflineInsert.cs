/*
 * Sets OfflineInsertTag and copies AttachmentWeight into OfflineInsertWeight, plus the
 * InsertTypeCode. TagBre writes the same InsertTypeCode, so whichever rule runs later wins.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class TagOfflineInsert : DocumentRuleBase
    {

        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            previousResult.OfflineInsertTag = true;
            previousResult.OfflineInsertWeight = settings.AttachmentWeight;
            previousResult.InsertTypeCode = settings.InsertTypeCode;
            return previousResult;
        }
    }
}
