/*
 * Inbound rule whose Run only sets IsSplitItem on the running inbound result and returns that same
 * object.
 */
using ElnoLix.BL.Managers;
using ElnoLix.BL.Workflows.Domain;
using ElnoLix.PDF;

namespace ElnoLix.BL.Workflows
{
    public class SplitAndUploadToS3 : InboundDocumentRuleBase
    {
        public override InboundRuleProcessResult Run(InboundRuleProcessResult previousResult)
        {
            previousResult.IsSplitItem = true;
            return previousResult;
        }
    }
}
