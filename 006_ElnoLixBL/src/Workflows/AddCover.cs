/*
 * Abstract cover rule: resolves the pages chosen by ApplyToPages and IsDuplex, then calls AddCover
 * for each one with the attachment path and the OverlayCover flag.
 */
using ElnoLix.BL.Workflows.Domain;
using ElnoLix.PDF;
using System;
using System.Collections.Generic;

namespace ElnoLix.BL.Workflows
{
    public abstract class AddCover : DocumentRuleBase
    {
        private readonly PdfManipulator pdfManipulator;

        public AddCover()
        {
            pdfManipulator = new PdfManipulator();
        }

        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            try
            {
                List<int> pages = pdfManipulator.GetPagesFromSetting(settings.SourcePath, settings.ApplyToPages, settings.IsDuplex);

                foreach (var page in pages)
                {
                    try
                    {
                        pdfManipulator.AddCover(settings.SourcePath, page, settings.AttachmentPath, 1, settings.OverlayCover);
                    }
                    catch (InvalidOperationException ex)
                    {
                        // An InvalidOperationException on one page only appends a warning naming
                        // this rule's type, and the loop goes on with the next page.
                        previousResult.Warning += ex.Message + " Rule " + GetType().ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including one from resolving the pages, ends the loop and
                // marks the whole result as failed.
                previousResult.HasError = true;
                previousResult.ErrorDescription = ex.ToString();
            }

            return previousResult;
        }
    }
}
