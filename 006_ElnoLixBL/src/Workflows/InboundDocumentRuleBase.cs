/*
 * Separate base for inbound rules, whose Run takes only the inbound result and no settings.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public abstract class InboundDocumentRuleBase
    {
        public abstract InboundRuleProcessResult Run(InboundRuleProcessResult previousResult);
    }
}
