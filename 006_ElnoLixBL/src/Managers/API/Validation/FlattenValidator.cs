/*
 * Runs pdfManipulator.Flatten on the item's file and reports a failure under the Flatten reason
 * code.
 */
using ElnoLix.BL.Model;
using ElnoLix.PDF;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;

namespace ElnoLix.BL.Managers.API.Validation
{
    public class FlattenValidator : BasePdfValidator
    {
        public FlattenValidator(PdfManipulator manipulator) : base(manipulator)
        {
        }

        public override PostItemError Validate(PostItemProcessInfo documentInfo)
        {
            PostItemError error = new PostItemError();

            if(!pdfManipulator.Flatten(documentInfo.FilePath, out string errorDescription))
            {
                error.ErrorCode = (int)ReasonTypes.Flatten;
                // The description is the enum's own description text, not the message Flatten
                // returns, so every flatten failure reads the same.
                error.ErrorDescription = ReasonTypes.Flatten.ToDescription();
                return error;
            }

            return error;
        }
    }
}
