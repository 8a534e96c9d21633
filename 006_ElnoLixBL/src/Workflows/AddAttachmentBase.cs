/*
 * Shared attachment step: each rule object's own helper appends the attachment file to the source
 * file, and any exception becomes error fields on the result.
 */
using ElnoLix.BL.Workflows.Domain;
using ElnoLix.PDF;
using System;

namespace ElnoLix.BL.Workflows
{
    public abstract class AddAttachmentBase : DocumentRuleBase
    {
        private TextSharpManipulator textSharpManipulator;
        public AddAttachmentBase()
        {
            textSharpManipulator = new TextSharpManipulator();
        }

        public RuleProcessResult Run(string sourcePath, string attachmentPath, bool insertBlankPage, RuleProcessResult previousResult)
        {
            // This is the caller's result object, not a copy, so error fields land on the result
            // shared along the chain.
            var result = previousResult;
            try
            {
                 textSharpManipulator.AddAttachment(sourcePath, attachmentPath, insertBlankPage);
            }
            catch (Exception ex)
            {
                result.HasError = true;
                result.ErrorDescription = ex.ToString();
            }

            return result;
        }
    }
}
