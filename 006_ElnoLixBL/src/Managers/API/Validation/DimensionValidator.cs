/*
 * Rejects the item with the DimensionViolation code and the manipulator's message when the PDF
 * fails its dimension check; otherwise an empty error is returned.
 */
using ElnoLix.DL;
using ElnoLix.PDF;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;

namespace ElnoLix.BL.Managers.API.Validation
{
    public class DimensionValidator : BasePdfValidator
    {
        public DimensionValidator(PdfManipulator manipulator) : base(manipulator)
        {
        }

        public override Model.PostItemError Validate(Model.PostItemProcessInfo documentInfo)
        {
            Model.PostItemError error = new Model.PostItemError();

            // The check itself is done by the PDF layer; this class only maps its result to a
            // PostItemError.
            if(!pdfManipulator.ValidateDimension(documentInfo.FilePath, out string message))
            {
                error.ErrorCode = (int)ReasonTypes.DimensionViolation;
                error.ErrorDescription = message;
                return error;
            }

            return error;
        }
    }
}
