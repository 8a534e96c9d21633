/*
 * Splits an uploaded PDF into several files, either by keyword with a watch-zone rectangle or by
 * page count, and records how many files came out. Validate picks the mode. A split helper then
 * calls SplitDocumentManager, stores the count as TotalItemsCount on the document submission, and
 * marks the result InvalidDocument when nothing was produced. When a split produced files, a
 * background task watches the stored submission status and calls Cancel on the same
 * SplitDocumentManager if the submission ends up Cancelled. Split errors are only logged; the
 * returned PostItemError carries an error only in the zero-files case.
 */
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.PDF;
using ElnoLix.Utilities;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ElnoLix.BL.Managers.API.Validation
{
    /// <summary>
    /// Class SplitPdfValidator.
    /// </summary>
    public class SplitPdfValidator : BasePdfValidator
    {
        #region Private Members
        /// <summary>
        /// The folder manager
        /// </summary>
        private FolderManager folderManager;

        /// <summary>
        /// The logger
        /// </summary>
        private NLogLogger logger;

        /// <summary>
        /// The document submission manager
        /// </summary>
        private readonly DocumentSubmissionManager documentSubmissionManager;

        /// <summary>
        /// The split document manager
        /// </summary>
        private readonly SplitDocumentManager splitDocumentManager;
        #endregion


        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SplitPdfValidator"/> class.
        /// </summary>
        /// <param name="manipulator">The manipulator.</param>
        public SplitPdfValidator(PdfManipulator manipulator) : base(manipulator)
        {
            // Each validator instance builds its own managers, so the Cancel issued by the watcher
            // reaches only this instance's SplitDocumentManager.
            folderManager = new FolderManager();
            documentSubmissionManager = new DocumentSubmissionManager();
            splitDocumentManager = new SplitDocumentManager();
            logger = new NLogLogger("split-pdf-validator");
        }
        #endregion


        #region Public Methods
        /// <summary>
        /// Validates the specified document information.
        /// </summary>
        /// <param name="documentInfo">The document information.</param>
        /// <returns>The result of validating the file against the validator rule.</returns>
        public override PostItemError Validate(PostItemProcessInfo documentInfo)
        {
            // The same result object is passed into the split helpers, which fill it in place.
            PostItemError result = new PostItemError();
            string message;

            logger.LogInfo("Split document Validate ivoked.");

            // Keyword splitting takes precedence when both flags are set.
            if (documentInfo.IsSplitByKeyword)
            {
                message = SplitByKeyword(documentInfo, result);
                if(!string.IsNullOrWhiteSpace(message))
                {
                    // The prefix tells which split mode failed; the message is not copied into
                    // result.
                    this.logger.LogError("Error in split by keyword. " + message);
                }
                return result;
            }
            else if (documentInfo.IsSplittedByPage || (!documentInfo.IsSplittedByPage && !documentInfo.IsSplitByKeyword))
            {
                // Reached whenever keyword splitting is off, so page splitting is also what
                // happens when neither flag is set.
                message = SplitByPage(documentInfo, result);
                if (!string.IsNullOrWhiteSpace(message))
                {
                    this.logger.LogError("Error in split by page. " + message);
                }
                return result;
            }
            else
            {
                this.folderManager.MoveFile(documentInfo.FilePath, Path.Combine(documentInfo.SplitPath, documentInfo.FileName), out message);
                return result;
            }
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// Splits the by page.
        /// </summary>
        /// <param name="documentInfo">The document information.</param>
        /// <param name="result">The result.</param>
        /// <returns>System.String.</returns>
        private string SplitByPage(PostItemProcessInfo documentInfo, PostItemError result)
        {
            string message;
            // IsSplittedByPage is passed through as is, so it is false when this path was reached
            // only because neither flag was set. The returned count is taken as the number of
            // split files, and message carries any error text.
            var splittedFilesCount = this.splitDocumentManager.SplitPdfByPage(documentInfo.FilePath, documentInfo.SplitPageCount, documentInfo.SplitPath, documentInfo.IsSplittedByPage, out message);

            documentInfo.DocumentSubmission.TotalItemsCount = splittedFilesCount;

            // The count is saved before the zero check, so a failed split is stored as
            // TotalItemsCount 0.
            this.documentSubmissionManager.Update(documentInfo.DocumentSubmission);

            if (splittedFilesCount == 0)
            {
                result.ErrorCode = (int)ReasonTypes.InvalidDocument;
                result.ErrorDescription = TypeHelper.ToDescription(ReasonTypes.InvalidDocument);
            }
            else
            {
                // Returns at once; the watcher runs on its own task and is not awaited.
                this.StopProcessingIfCanceled(documentInfo.DocumentSubmission.Id);
            }

            return message;
        }

        /// <summary>
        /// Splits the by keyword.
        /// </summary>
        /// <param name="documentInfo">The document information.</param>
        /// <param name="result">The result.</param>
        /// <returns>System.String.</returns>
        private string SplitByKeyword(PostItemProcessInfo documentInfo, PostItemError result)
        {
            // SplitConfiguration must be set when IsSplitByKeyword is true, since its watch-zone
            // values are read without a null check.
            SplitConfiguration configuration = documentInfo.SplitConfiguration;
            float watchZoneX = configuration.WatchZoneX;
            float watchZoneY = configuration.WatchZoneY;
            float watchZoneWidth = configuration.WatchZoneWidth;
            float watchZoneHeight = configuration.WatchZoneHeight;

            string message;
            // The page count is fetched inline and its error message discarded, so an unreadable
            // file is passed on with whatever count GetPageCount returns.
            var splittedFilesCount = this.splitDocumentManager.SplitPdfByKeyword(
                                                                        documentInfo.FilePath,
                                                                        documentInfo.SplitKeyword,
                                                                        documentInfo.SplitPath,
                                                                        watchZoneX,
                                                                        watchZoneY,
                                                                        watchZoneWidth,
                                                                        watchZoneHeight,
                                                                        pdfManipulator.GetPageCount(documentInfo.FilePath, out _),
                                                                        out message);

            // Same bookkeeping as SplitByPage: save the count, then either flag zero files as
            // InvalidDocument or start the cancellation watcher.
            documentInfo.DocumentSubmission.TotalItemsCount = splittedFilesCount;

            this.documentSubmissionManager.Update(documentInfo.DocumentSubmission);


            if (splittedFilesCount == 0)
            {
                result.ErrorCode = (int)ReasonTypes.InvalidDocument;
                result.ErrorDescription = TypeHelper.ToDescription(ReasonTypes.InvalidDocument);
            }
            else
            {
                this.StopProcessingIfCanceled(documentInfo.DocumentSubmission.Id);
            }

            return message;
        }

        /// <summary>
        /// Stops the processing if cancelled.
        /// </summary>
        /// <param name="documentSubmissionId">The document submission identifier.</param>
        private void StopProcessingIfCanceled(int documentSubmissionId)
        {
            Task.Run(() => 
            {
                // The Milliseconds component of 0.2 seconds is 200, so each poll waits 200 ms.
                var delay = TimeSpan.FromSeconds(0.2).Milliseconds;
                // Read once before the loop, so a submission that is already out of Processing
                // skips polling entirely.
                var submission = this.documentSubmissionManager.GetById(documentSubmissionId);
                // Polls the stored status every 200 ms while it stays Processing. Cancellation is
                // acted on only once the status has left Processing.
                while (submission.StatusId == (int)DocumentSubmissionStatusTypes.Processing)
                {
                    Thread.Sleep(delay);
                    submission = this.documentSubmissionManager.GetById(documentSubmissionId);
                }

                // Any final status other than Cancelled ends the watcher without action.
                if (submission.StatusId == (int)DocumentSubmissionStatusTypes.Cancelled)
                {
                    this.splitDocumentManager.Cancel();
                }
            });
        }
        #endregion
    }
}
