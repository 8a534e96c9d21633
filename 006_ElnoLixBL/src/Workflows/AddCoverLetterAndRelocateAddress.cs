/*
 * Copies the address area of the source document into the attachment. Only if that copy reports
 * success is the attachment merged with the source. Otherwise a warning naming the source path and
 * this rule is added and nothing is merged.
 */
using ElnoLix.BL.Workflows.Domain;
using ElnoLix.PDF;

namespace ElnoLix.BL.Workflows
{
    public class AddCoverLetterAndRelocateAddress : DocumentRuleBase
    {
        private PdfManipulator pdfManipulator;

        public AddCoverLetterAndRelocateAddress()
        {
            pdfManipulator = new PdfManipulator();
        }

        public override RuleProcessResult Run(RuleSettings settings, RuleProcessResult previousResult)
        {
            // The white zone is passed width before height, while the must zone is passed height
            // before width, so keep this argument order when changing the call.
            if (pdfManipulator.CopyAddressArea(
                    settings.SourcePath,
                    settings.AttachmentPath,
                    settings.X,
                    settings.Y,
                    settings.Height,
                    settings.Width,
                    settings.PostedDocumentWhiteZoneX,
                    settings.PostedDocumentWhiteZoneY,
                    settings.PostedDocumentWhiteZoneWidth,
                    settings.PostedDocumentWhiteZoneHeight,
                    settings.PostedDocumentMustZoneX,
                    settings.PostedDocumentMustZoneY,
                    settings.PostedDocumentMustZoneHeight,
                    settings.PostedDocumentMustZoneWidth)
                )
            {
                
                try
                {
                    // A merge failure is recorded as an error on the result rather than thrown to
                    // the caller.
                    pdfManipulator.MergeDocuments(settings.AttachmentPath, settings.SourcePath, false, true);
                }
                catch (System.Exception ex)
                {
                    previousResult.HasError = true;
                    previousResult.ErrorDescription = ex.ToString();
                }

            }
            else
            {
                // no address found on source document
                previousResult.Warning += "The source document does not not have an address - " + settings.SourcePath + ". Rule " + GetType().ToString();

            }


            // All three paths (success, failed merge and missing address) return the same
            // caller-owned result object.
            return previousResult;
        }
    }
}
