/*
 * Stamps the image at settings.AttachmentPath onto every page chosen by ApplyToPages and IsDuplex,
 * at position X and Y.
 */
using ElnoLix.BL.Workflows.Domain;
using ElnoLix.PDF;
using System.Collections.Generic;

namespace ElnoLix.BL.Workflows
{
    public class AddImage : DocumentRuleBase
    {
        private readonly PdfManipulator pdfManipulator;

        public AddImage()
        {
            pdfManipulator = new PdfManipulator();
        }


        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            // The page lookup sits outside the try, so its exceptions reach the caller instead of
            // marking the result.
            List<int> pages = pdfManipulator.GetPagesFromSetting(settings.SourcePath, settings.ApplyToPages, settings.IsDuplex);

            try
            {
                foreach (var page in pages)
                {
                    pdfManipulator.AddImage(settings.SourcePath, page, settings.AttachmentPath, settings.X, settings.Y);
                }
            }
            catch
            {
                // Only HasError is set here; ErrorDescription is left as it was.
                previousResult.HasError = true;
            }
            return previousResult;
        }
    }
}
