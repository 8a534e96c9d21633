/*
 * Rejects a PDF whose sheet count exceeds the limit configured for its batch, reporting it under
 * the Splitability reason code with the manipulator's message.
 */
using ElnoLix.DL;
using ElnoLix.PDF;
using ElnoLix.Utilities.Enums;
using System.Linq;

namespace ElnoLix.BL.Managers.API.Validation
{
    public class PageCountValidator : BasePdfValidator
    {
        public PageCountValidator(PdfManipulator pdfManipulator) : base(pdfManipulator)
        {
        }

        public override Model.PostItemError Validate(Model.PostItemProcessInfo documentInfo)
        {
            Model.PostItemError error = new Model.PostItemError();

            var batch = DbContext.PostBatches.FirstOrDefault(pb => pb.Id == documentInfo.BatchId);
            var configuration = DbContext.Configurations.FirstOrDefault();
            // The batch's IsSimplex flag chooses between the simplex and duplex maximum in the
            // first Configurations row, and the same flag is passed on to ValidatePageCount.
            var maxNumberOfSheet = batch.IsSimplex ? configuration.MaxNumberOfSheetSimplex : configuration.MaxNumberOfSheetDuplex;
            if (!pdfManipulator.ValidatePageCount(documentInfo.FilePath, maxNumberOfSheet, batch.IsSimplex, out int pageCount, out string message))
            {
                error.ErrorCode = (int)ReasonTypes.Splitability;
                error.ErrorDescription = message;
            }

            return error;
        }
    }
}
