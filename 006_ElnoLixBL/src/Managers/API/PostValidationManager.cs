/*
 * Validates a posted PDF with two ordered chains of validators and reports the first failure.
 * ProcessPostDocument first writes the original file name into the PDF's Keywords metadata, then
 * runs the flatten, splitability and split checks. ValidateItem runs the page count, dimension and
 * address checks. Both return the same status object held by the manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers.API.Validation;
using ElnoLix.BL.Model;
using ElnoLix.PDF;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;


namespace ElnoLix.BL.Managers.API
{
    public class PostValidationManager : BaseManager
    {
        private List<IPostItemValidator> splitValidators;
        private List<IPostItemValidator> validators;
        private PdfManipulator pdfManipulator;
        private NLogLogger nlogLogger;
        /// <summary>
        /// There is one status object per manager: every call overwrites its Error and returns it,
        /// so a status returned earlier changes when the manager is used again.
        /// </summary>
        private readonly PostItemStatusModel processedItemStatus = new PostItemStatusModel();
        public PostValidationManager()
        {
            validators = new List<IPostItemValidator>();
            splitValidators = new List<IPostItemValidator>();
            pdfManipulator = new PdfManipulator();
            nlogLogger = new NLogLogger("validatorlog");

        }
        public PostItemStatusModel ProcessPostDocument(PostItemProcessInfo info) 
        {
            RegisterSplitValidators();
            PostItemError error;

            try
            {
                // Setup reference nr as PDF metadata
                TextSharpManipulator.SetPdfMetadata(info.FilePath, "Keywords", info.OriginalFileName);
            }
            catch (Exception exception)
            {
                // If the metadata write fails, the validators are not run; the error code is
                // PdfDocumentWriteError and the description is the reason text followed by the
                // exception text.
                processedItemStatus.Error = new PostItemError
                {
                    ErrorCode = (int)ReasonTypes.PdfDocumentWriteError,
                    ErrorDescription = ((ReasonTypes)ReasonTypes.PdfDocumentWriteError).ToDescription() + exception.ToString()
                };
                return processedItemStatus;
            }

            error = ValidateDocument(info, splitValidators);
            processedItemStatus.Error = error;
            return processedItemStatus;
        }

        public PostItemStatusModel ValidateItem(PostItemProcessInfo info)
        {
            RegisterValidators();
            PostItemError error = ValidateDocument(info, validators);
            processedItemStatus.Error = error;
            return processedItemStatus;
        }
        /// <summary>
        /// Runs validators in list order and stops at the first non-zero ErrorCode, logging the
        /// start and end of each with the item's process properties. If all pass, the last
        /// validator's error is returned; with an empty list, a fresh PostItemError is returned.
        /// </summary>
        private PostItemError ValidateDocument(PostItemProcessInfo info, List<IPostItemValidator> validators)
        {

            PostItemError error = new PostItemError();
            IDictionary key = nlogLogger.GetPostItemProcessProperties(info);
            string message;
            for (var i = 0; i < validators.Count; i++)
            {
                message = "validator " + validators[i].GetType().FullName + " start";
                nlogLogger.LogInfo(message, key);
                error = validators[i].Validate(info);
                if (error.ErrorCode != 0)
                {
                    message = string.Format("validator {0} end with error - {1} - {2}",
                        validators[i].GetType().FullName, error.ErrorCode, error.ErrorDescription);
                    nlogLogger.LogError(message, key);
                    return error;
                }
                message = "validator " + validators[i].GetType().FullName + " end";
                nlogLogger.LogInfo(message, key);
            }

            return error;
        }

        private void RegisterValidators()
        {
            // Clearing before adding means repeated calls rebuild the list rather than grow it;
            // the order here is the order the checks run.
            validators.Clear();
            validators.Add(new PageCountValidator(pdfManipulator));
            validators.Add(new DimensionValidator(pdfManipulator));
            validators.Add(new AddressValidator(pdfManipulator));
        }

        private void RegisterSplitValidators()
        {
            // As with the item validators, the list is rebuilt on each call, and flattening is
            // checked before splitability and splitting.
            splitValidators.Clear();
            splitValidators.Add(new FlattenValidator(pdfManipulator));
            splitValidators.Add(new SplitabilityValidator(pdfManipulator));
            splitValidators.Add(new SplitPdfValidator(pdfManipulator));
        }
    }
}
