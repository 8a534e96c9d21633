/*
 * Checks a page-split item against its SplitPageCount through pdfManipulator.ValidateSplitability
 * and reports a failure under the Splitability reason code with the manipulator's message.
 */
using ElnoLix.DL;
using ElnoLix.PDF;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Managers.API.Validation
{
    public class SplitabilityValidator : BasePdfValidator
    {
        public SplitabilityValidator(PdfManipulator pdfManipulator) : base(pdfManipulator)
        {
        }

        public override Model.PostItemError Validate(Model.PostItemProcessInfo documentInfo)
        {
            Model.PostItemError error = new Model.PostItemError();

            // Items that are not split by page skip the check and always pass with an empty error.
            if (documentInfo.IsSplittedByPage)
            {
                if (!pdfManipulator.ValidateSplitability(documentInfo.FilePath, documentInfo.SplitPageCount, out int pageCount, out string message))
                {
                    error.ErrorCode = (int)ReasonTypes.Splitability;
                    error.ErrorDescription = message;
                }
            }
            
            return error;
        }
    }
}
