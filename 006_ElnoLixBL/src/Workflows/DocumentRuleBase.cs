/*
 * Empty abstract layer between PreProcessingRuleBase and the document rules; it adds no members.
 */
using ElnoLix.BL.Workflows.Domain;

namespace ElnoLix.BL.Workflows
{
    public abstract class DocumentRuleBase : PreProcessingRuleBase
    {
    }
}
