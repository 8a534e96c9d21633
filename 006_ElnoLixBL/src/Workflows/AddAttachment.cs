/*
 * Rule that appends settings.AttachmentPath to settings.SourcePath through AddAttachmentBase and
 * never asks for a blank page.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public class AddAttachment : AddAttachmentBase
    {
        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            return Run(settings.SourcePath, settings.AttachmentPath, false, previousResult);
        }
    }
}
