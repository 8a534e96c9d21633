/*
 * Appends the attachment like AddAttachment but passes settings.IsDuplex as insertBlankPage, so
 * only duplex jobs request a blank page.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class AddAttachmentWithBlank : AddAttachmentBase
    {
        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            return Run(settings.SourcePath, settings.AttachmentPath, settings.IsDuplex, previousResult);
        }
    }
}
