/*
 * Moves document submissions from the database into AWS processing, and lets a caller block until
 * one submission has a preview result. Invoke gathers received submissions, admits possible-merge
 * submissions while the organization's running-merge limit allows, and picks up merge submissions
 * left in processing-merge for over a minute. It marks the gathered ones as processing and routes
 * each by type: regular and split go to a Lambda function whose call is not awaited, and merge
 * goes to a Step Functions state machine. WaitForResult re-reads the submission every 100 ms
 * through successive status stages, bounded by the AmazonLambdaWaitingTimeInSeconds setting, and
 * builds a 201 response from processed items and errors, or a 417 through CreateError. The two
 * halves share only database state, so WaitForResult depends on status changes written after
 * Invoke has dispatched the submission.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Amazon.Lambda;
using Amazon.Lambda.Model;
using Amazon.StepFunctions;
using Amazon.StepFunctions.Model;
using ElnoLix.BL.Factories;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers;
using ElnoLix.BL.Managers.API;
using ElnoLix.BL.Mapper;
using ElnoLix.BL.Model;
using ElnoLix.BL.Model.FileProcessing;
using ElnoLix.CommonModels.Models;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;
using Newtonsoft.Json;

namespace ElnoLix.BL.Invokers
{
    /// <summary>
    /// The four static settings are read from AppSettings once, when the type is first used, and
    /// int.Parse fails type initialization there if either numeric setting is missing or not an
    /// integer.
    /// </summary>
    public class ProcessDocumentSubmissionInvoker : IProcessDocumentSubmissionInvoker
    {
        /// <summary>
        /// The Amazon timeout (in seconds) used to wait for lambda to respond to the WaitForResult method
        /// </summary>
        private static readonly int AmazonLambdaWaitingTimeInSeconds = int.Parse(System.Configuration.ConfigurationManager.AppSettings["AmazonLambdaWaitingTimeInSeconds"]);

        /// <summary>
        /// The items count that will be processed by lambda in the Split preview
        /// </summary>
        private static readonly int SplitPreviewItemsCount = int.Parse(System.Configuration.ConfigurationManager.AppSettings["SplitPreviewItemsCount"]);

        /// <summary>
        /// The Amazon Lambda Function name used to invoke the Process Document Submission Lambda
        /// </summary>
        private static readonly string ProcessDocumentSubmissionFunctionName = System.Configuration.ConfigurationManager.AppSettings["ProcessDocumentSubmissionFunctionName"];

        /// <summary>
        /// The Amazon Step Function that will be used to process merge type
        /// </summary>
        private static readonly string ProcessDocumentStateMachine = System.Configuration.ConfigurationManager.AppSettings["ProcessDocumentStateMachine"];

        /// <summary>
        /// The logger instance
        /// </summary>
        private readonly NLogLogger _logger;

        /// <summary>
        /// The Configuration Manager instance
        /// </summary>
        private readonly ConfigurationManager _configurationManager;

        /// <summary>
        /// The Post API Manager instance
        /// </summary>
        private readonly PostAPIManager _postAPIManager;

        /// <summary>
        /// The Document Submission Manager instance
        /// </summary>
        private readonly DocumentSubmissionManager _documentSubmissionManager;

        /// <summary>
        /// The Amazon Lambda Client
        /// </summary>
        private readonly AmazonLambdaClient _amazonLambdaClient;

        /// <summary>
        /// The Amazon Step Functions Client
        /// </summary>
        private readonly AmazonStepFunctionsClient _amazonStepFunctionsClient;

        /// <summary>
        /// The object mapper instance
        /// </summary>
        private readonly ElnoLixAutoMapper _mapper;

        /// <summary>
        /// Instantiates a new instance of the <see cref="ProcessDocumentSubmissionInvoker"/> class
        /// </summary>
        public ProcessDocumentSubmissionInvoker()
        {
            // Every dependency is created here rather than injected, so each invoker instance
            // works through its own manager and mapper instances.
            _logger = new NLogLogger("document_submission_log");
            _configurationManager = new ConfigurationManager();
            _postAPIManager = new PostAPIManager();
            _documentSubmissionManager = new DocumentSubmissionManager();
            // The factories build the AWS clients; this class only uses them to invoke the Lambda
            // function and to start state machine executions.
            _amazonLambdaClient = AmazonLambdaClientFactory.CreateAmazonLambdaClient();
            _amazonStepFunctionsClient = AmazonStepFunctionClientFactory.CreateAmazonStepFunctionClient();
            _mapper = new ElnoLixAutoMapper();
            // Mappings must be registered before any GetMappedObject call, which Invoke and the
            // merge handler both make.
            _mapper.RegisterMappings();
        }

        /// <summary>
        /// Invokes the Process Document Submission Lambda for all document submissions with status received
        /// </summary>
        public void Invoke()
        {
            // Each handler catches its own failures, so only a failure in querying, status
            // updating or mapping stops the run; it is logged here and not rethrown to the caller.
            try
            {
                // Materialized with ToList so admitted possible-merge submissions can be appended
                // to it below.
                var documentSubmissions = _documentSubmissionManager.GetByStatus(DocumentSubmissionStatusTypes.Received).ToList();

                // Cutoff for stale merge work: a ProcessingMerge submission last updated 90
                // seconds ago is picked up again, one updated 20 seconds ago is not.
                var beforeOneMin = DateTime.UtcNow.AddMinutes(-1);

                // These stale submissions are re-dispatched but are not included in the status
                // update to Processing below.
                var invalidProccessingMergeSubmissions = _documentSubmissionManager
                    .GetByStatus(DocumentSubmissionStatusTypes.ProcessingMerge)
                    .Where(x => x.UpdatedDate < beforeOneMin)
                    .ToList();

                // Oldest first, so earlier submissions claim the organization's free merge slots
                // before later ones.
                var possibleMergeSubmissions = _documentSubmissionManager
                    .GetByStatus(DocumentSubmissionStatusTypes.PossibleMerge)
                    .OrderBy(x => x.CreatedDate)
                    .ToList();

                foreach (var ds in possibleMergeSubmissions)
                {
                    var organization = ds.PostedByUserProfile.Organization;

                    // The running-merge count is queried afresh for each submission, for that
                    // submission's organization.
                    var processingMergeSubmissionsCount = _documentSubmissionManager.GetProcessingMergeSubmissionsCount(organization.Id);

                    // Example: with a package limit of 3 and 2 running merges the submission is
                    // admitted; with 3 running it stays PossibleMerge for a later run. Admitted
                    // submissions pass through Received and are moved to Processing with the rest
                    // below.
                    if (processingMergeSubmissionsCount < organization.Package.PackageSpec.RunningSubmissions)
                    {
                        // set document submission as received
                        _documentSubmissionManager.UpdateDocumentSubmissionsStatus(new List<DocumentSubmission> { ds }, DocumentSubmissionStatusTypes.Received);
                        // add it to the list to process merge
                        documentSubmissions.Add(ds);
                    }
                }

                // set all document submission to processing status
                _documentSubmissionManager.UpdateDocumentSubmissionsStatus(documentSubmissions, DocumentSubmissionStatusTypes.Processing);

                // Union merges the two lists and drops duplicates by DocumentSubmission's default
                // equality; Distinct repeats the same check.
                var documentSubmissionsToProcess = documentSubmissions
                    .Union(invalidProccessingMergeSubmissions)
                    .Distinct();

                foreach (var documentSubmission in documentSubmissionsToProcess)
                {
                    // Handlers work on the mapped model, not the entity; the merge handler later
                    // saves that model back through the manager.
                    var documentSubmissionModel = _mapper.GetMappedObject<DocumentSubmission, DocumentSubmissionModel>(documentSubmission);

                    InvokeProcessDocumentSubmissionHandler(documentSubmissionModel);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error processing document submission.", ex);
            }
        }

        /// <summary>
        /// Waits for the document submission to be processed and returns the result
        /// </summary>
        /// <param name="documentSubmissionId"></param>
        public ProcessDocumentSubmissionResult WaitForResult(int documentSubmissionId)
        {
            // The row is read once before the wait loops; each loop then re-reads it so status
            // changes written elsewhere become visible.
            var documentSubmission = _documentSubmissionManager.GetById(documentSubmissionId);

            // The first post batch for this submission feeds the split flags of both success
            // responses.
            var postBatch = _postAPIManager.GetPostBatchesByDocumentSubmissionId(documentSubmission.Id).FirstOrDefault();

            // A submission still waiting for a merge slot is answered at once, without any
            // waiting.
            if (documentSubmission.StatusId == (int)DocumentSubmissionStatusTypes.PossibleMerge)
            {
                // IsProcessingSplitDocument needs a non-regular type or an EasyMailer batch, and
                // an EasyMailer batch also needs more than one item: Split without EasyMailer
                // gives true, Regular without EasyMailer false, EasyMailer with 1 item or no count
                // false, EasyMailer with 3 items true.
                var response = new ProcessDocumentSubmissionResult
                {
                    StatusCode = 201,
                    Response = new SuccessResponse
                    {
                        DocumentSubmissionId = StringHelper.Base64Encode(documentSubmissionId.ToString()),
                        Processed = documentSubmission.ProcessedItemsCount,
                        ProcessedItems = new List<ProcessedItem>(),
                        Errors = 0,
                        FileErrors = new List<FileError>(),
                        ErrorsDescritions = new List<string>(),
                        SplitTotalItemsCount = documentSubmission.TotalItemsCount ?? 0,
                        IsProcessingSplitDocument = (documentSubmission.TypeId != (int)PostTypes.Regular || postBatch.IsEasyMailer) && (postBatch.IsEasyMailer && documentSubmission.TotalItemsCount > 1 || !postBatch.IsEasyMailer),
                        ShowSplitInfoModal = !documentSubmission.PostedByUserProfile.HideSplitInfoModal
                    }
                };
                return response;
            }

            // One stopwatch times the first three wait loops, so with a setting of 30 seconds
            // those loops share 30 seconds between them.
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // waiting for preflights to be completed
            var totalWaitingTimeInMilliseconds = TimeSpan.FromSeconds(AmazonLambdaWaitingTimeInSeconds).TotalMilliseconds;
            // TimeSpan.Milliseconds is the millisecond component, which is 100 here and equals the
            // whole duration because it is under one second.
            var waitingTimeInMilliseconds = TimeSpan.FromSeconds(.1).Milliseconds;

            // Relies on the numeric order of the status enum: every value up to Preflighting, plus
            // PreflightingMerge, counts as still preflighting.
            while (documentSubmission.StatusId <= (int)DocumentSubmissionStatusTypes.Preflighting ||
                   documentSubmission.StatusId == (int)DocumentSubmissionStatusTypes.PreflightingMerge)
            {
                // Blocks the calling thread between reads; the caller is held for up to the full
                // budget with no asynchronous yield.
                System.Threading.Thread.Sleep(waitingTimeInMilliseconds);
                documentSubmission = _documentSubmissionManager.GetById(documentSubmissionId);
                // The timeout fires while the status is still any of the preflighting statuses.
                if (stopWatch.ElapsedMilliseconds > totalWaitingTimeInMilliseconds &&
                    (documentSubmission.StatusId <= (int)DocumentSubmissionStatusTypes.Preflighting || documentSubmission.StatusId == (int)DocumentSubmissionStatusTypes.PreflightingMerge))
                {
                    _logger.LogError($"Document submission Id: {documentSubmissionId} - Waiting more than {AmazonLambdaWaitingTimeInSeconds} seconds for the preflighting to finish.");
                    // CreateError may wait again for error rows on its own stopwatch, so a timeout
                    // path can take up to twice the configured seconds.
                    return CreateError(documentSubmissionId);
                }
            }

            // waiting until it starts the split process
            while (documentSubmission.StatusId <= (int)DocumentSubmissionStatusTypes.Processing)
            {
                System.Threading.Thread.Sleep(waitingTimeInMilliseconds);
                // Re-read after each sleep; the timeout test below runs on this fresh row, so a
                // submission that moved on during the sleep just leaves the loop.
                documentSubmission = _documentSubmissionManager.GetById(documentSubmissionId);
                // After the budget is spent, a submission still at or before Processing status ends
                // the wait with an error.
                if (stopWatch.ElapsedMilliseconds > totalWaitingTimeInMilliseconds && documentSubmission.StatusId <= (int)DocumentSubmissionStatusTypes.Processing)
                {
                    _logger.LogError($"Document submission Id: {documentSubmissionId} - Waiting more than {AmazonLambdaWaitingTimeInSeconds} seconds for the split to start.");
                    return CreateError(documentSubmissionId);
                }
            }

            // Stop followed by Start resumes the same stopwatch without resetting it, so the next
            // loop continues from the time already spent.
            stopWatch.Stop();
            stopWatch.Start();

            // Waits while the status is PreflightingCompleted, which the merge handler sets after
            // starting the state machine, and TotalItemsCount has not yet been written.
            while (documentSubmission.StatusId == (int)DocumentSubmissionStatusTypes.PreflightingCompleted && !documentSubmission.TotalItemsCount.HasValue)
            {
                System.Threading.Thread.Sleep(waitingTimeInMilliseconds);
                documentSubmission = _documentSubmissionManager.GetById(documentSubmissionId);
                if (stopWatch.ElapsedMilliseconds > totalWaitingTimeInMilliseconds && documentSubmission.StatusId == (int)DocumentSubmissionStatusTypes.PreflightingCompleted && !documentSubmission.TotalItemsCount.HasValue)
                {
                    _logger.LogError($"Document submission Id: {documentSubmissionId} - Waiting more than {AmazonLambdaWaitingTimeInSeconds} for the TotalItemsCount to update.");
                    return CreateError(documentSubmissionId);
                }
            }

            // Any other status skips the loop above, so a submission can reach this point with no
            // count; without this check the Value read below would throw.
            if (!documentSubmission.TotalItemsCount.HasValue)
            {
                _logger.LogError($"Document submission Id: {documentSubmissionId} - Unable to get TotalItemsCount.");
                return CreateError(documentSubmissionId);
            }

            // The stopwatch is restarted here, so the next loop gets its own budget.
            stopWatch.Restart();

            // Number of items to wait for: the smaller of the submission's total and the preview
            // size. Example: 40 items with SplitPreviewItemsCount 5 gives 5; 3 items gives 3.
            var totalItems = Math.Min(documentSubmission.TotalItemsCount.Value, SplitPreviewItemsCount);
            if (documentSubmission.TypeId == (int)PostTypes.Regular)
            {
                // A regular submission waits for a single item whatever its total.
                totalItems = 1;
            }

            // waiting either it completes all the processing or the items process count is more or equal to SplitPreviewItemsCount
            while (documentSubmission.StatusId != (int)DocumentSubmissionStatusTypes.Processed &&
                   documentSubmission.StatusId != (int)DocumentSubmissionStatusTypes.ProcessedSuccessfully &&
                   documentSubmission.ProcessedItemsCount + documentSubmission.ErrorsCount < totalItems)
            {
                System.Threading.Thread.Sleep(waitingTimeInMilliseconds);

                // Successes and errors both count toward the target, so 4 processed items plus 1
                // error meet a target of 5.
                documentSubmission = _documentSubmissionManager.GetById(documentSubmissionId);

                // The conditions are tested again on the fresh row so a submission that finished
                // during the sleep is not reported as timed out.
                if (stopWatch.ElapsedMilliseconds > totalWaitingTimeInMilliseconds &&
                    documentSubmission.StatusId != (int)DocumentSubmissionStatusTypes.Processed &&
                    documentSubmission.StatusId != (int)DocumentSubmissionStatusTypes.ProcessedSuccessfully &&
                    documentSubmission.ProcessedItemsCount + documentSubmission.ErrorsCount < totalItems)
                {
                    // For a submission that keeps polling, this entry is logged again on every 100
                    // ms pass once the budget is spent.
                    _logger.LogError($"Document submission Id: {documentSubmissionId} - Unable to get {totalItems} processed. Current processed items count: {documentSubmission.ProcessedItemsCount}. Current errors count: {documentSubmission.ErrorsCount}.");

                    // Split and regular submissions, or submissions that have already finished,
                    // return an error here. Any other submission keeps polling.
                    if ((documentSubmission.TypeId == (int)PostTypes.Split || documentSubmission.TypeId == (int)PostTypes.Regular || documentSubmission.StatusId == (int)DocumentSubmissionStatusTypes.Processed) || documentSubmission.StatusId == (int)DocumentSubmissionStatusTypes.ProcessedSuccessfully)
                    {
                        return CreateError(documentSubmissionId);
                    }
                }
            }

            // Post items are read with the argument 1; when none exist, the data-item lookup is
            // used instead, and both lists feed the same response mapping.
            var processedItems = _documentSubmissionManager.GetProcessedItemsByDocumenetSubmissionId(documentSubmissionId, 1)
                .ToList();

            if (!processedItems.Any())
            {
                processedItems = _documentSubmissionManager.GetProcessedDataItemsByDocumenetSubmissionId(documentSubmissionId, 1)
                    .ToList();
            }

            // get updated document submission
            documentSubmission = _documentSubmissionManager.GetById(documentSubmissionId);
            // Errors and ErrorsDescritions below take only errors whose SplitStartPage and
            // SplitEndPage are both 0, while FileErrors lists all of them. Example: three errors,
            // one of them 0 to 0, give Errors 1 and three FileErrors.
            var errors = _documentSubmissionManager.GetErrors(documentSubmissionId);
            
            // ShowSplitInfoModal here reads the batch's user profile, while the early
            // PossibleMerge response reads the submission's posting user profile.
            var successResponse = new SuccessResponse
            {
                DocumentSubmissionId = StringHelper.Base64Encode(documentSubmissionId.ToString()),
                Processed = documentSubmission.ProcessedItemsCount,
                ProcessedItems = processedItems.Select(x => CreateProcessedItemResponse(x.Id, x, documentSubmission.BatchIdFromClient)).ToList(),
                Errors = errors.Count(x => x.SplitStartPage == 0 && x.SplitEndPage == 0),
                FileErrors = errors.ToList(),
                ErrorsDescritions = errors.Where(x => x.SplitStartPage == 0 && x.SplitEndPage == 0).Select(x => x.Reason).ToList(),
                SplitTotalItemsCount = documentSubmission.TotalItemsCount ?? 0,
                IsProcessingSplitDocument = (documentSubmission.TypeId != (int)PostTypes.Regular || postBatch.IsEasyMailer ) && (postBatch.IsEasyMailer && documentSubmission.TotalItemsCount > 1 || !postBatch.IsEasyMailer),
                ShowSplitInfoModal = !postBatch.UserProfile.HideSplitInfoModal
            };

            return new ProcessDocumentSubmissionResult
            {
                StatusCode = 201,
                Response = successResponse
            };
        }

        /// <summary>
        /// Invokes process document submission handler
        /// </summary>
        /// <param name="documentSubmission"></param>
        private void InvokeProcessDocumentSubmissionHandler(DocumentSubmissionModel documentSubmission)
        {
            // A TypeId other than Regular, Split or Merge matches no case and is skipped without
            // logging, leaving the status as Invoke set it.
            switch (documentSubmission.TypeId)
            {
                case (int)PostTypes.Regular:
                case (int)PostTypes.Split:
                    InvokeProcessSplitAndRegularHandler(documentSubmission);
                    break;
                case (int)PostTypes.Merge:
                    InvokeProcessMergeHandler(documentSubmission);
                    break;
            }
        }

        /// <summary>
        /// Process merge using AWS State Machine
        /// </summary>
        /// <param name="documentSubmission"></param>
        private void InvokeProcessMergeHandler(DocumentSubmissionModel documentSubmission)
        {
            // Failures are logged per submission, so Invoke's loop goes on to the next one and
            // this submission keeps the status Invoke gave it.
            try
            {
                _logger.LogInfo($"Start merge: {documentSubmission.Id}.");

                // load the batch
                var batch = _postAPIManager.GetPostBatchId(documentSubmission.BatchIdFromClient);
                // load split configuration
                var splitConfiguration = _postAPIManager.GetSplitConfiguration(batch, batch.PostBox?.PBID ?? "");
                // load attachments
                var attachmentList = _documentSubmissionManager.GetAttachmentsByDocumentSubmissionId(documentSubmission.Id)
                    .OrderBy(x => x.OrderNumber)
                    .Select(x => x.PreflightedFileName)
                    .ToList();

                // get the organization post permissions
                var permission = _postAPIManager.DbContext.Permissions.Find(batch.UserProfile.PermissionId);
                // refresh the permission data
                _postAPIManager.DbContext.Entry(permission).Reload();

                // Tag and split settings come from the batch, and file name and data-item links
                // from the submission; IsSplitByKeyword is also true whenever a split
                // configuration exists.
                var processingInfo = new PostItemProcessInfo
                {
                    BatchId = batch.Id,
                    BatchIdFromClient = documentSubmission.BatchIdFromClient,
                    Tag = batch.PostBox?.PBID ?? "",
                    OriginalFileName = documentSubmission.DocumentName,
                    FileName = batch.OriginalFileId,
                    InternationalPost = permission.InternationalPost,
                    IsSplittedByPage = batch.IsSplittedByPage,
                    SplitPageCount = batch.SplitPageCount,
                    SplitKeyword = batch.Keyword,
                    IsSplitByKeyword = batch.IsSplittedByKeyword || splitConfiguration != null,
                    SplitConfiguration = splitConfiguration,
                    Attachments = attachmentList,
                    DocumentSubmission = documentSubmission,
                    CreatedFromDataItem = documentSubmission.CreatedFromDataItem,
                    CreatedFromDataItemId = documentSubmission.DataItemId
                };

                // Lowercased so department matching is case-insensitive; a missing department
                // becomes empty, which excludes every department-scoped rule.
                var department = (documentSubmission.PostedByUserProfile.Department ?? string.Empty).ToLower();
                var userId = documentSubmission.PostedByUserProfile.Id;
                var organizationId = documentSubmission.PostedByUserProfile.OrganizationId;
                // AsNoTracking reads the rules without attaching them to the context. A rule
                // applies when it covers the whole organization, lists this user, or names the
                // user's department within the organization; the department test here is a
                // substring match on the rule's stored department text.
                var documentRules = _documentSubmissionManager.DbContext.DocumentRules.AsNoTracking()
                    .Where(r => r.ProductCategoryId == (int)ProductCategoryTypes.EasyMail)
                    .Where(r => !r.IsDeleted)
                    .Where(r => r.ApplyTo == ApplyTo.All && r.OrganizationId == organizationId ||
                                (r.ApplyTo == ApplyTo.Some && r.RuleUsers.Any(u => u.UserId == userId)) ||
                                (r.ApplyTo == ApplyTo.Departments && r.OrganizationId == organizationId && department != null && department != "" && r.RuleDepartments.ToLower().Contains(department)))
                    .ToList()
                    .Select(x => _mapper.GetMappedObject<DocumentRule, DocumentRuleModel>(x))
                    .ToList();

                // Tightens the department match after mapping: the query above keeps any rule
                // whose department text contains the department, and this pass requires an exact,
                // case-insensitive entry in the mapped department list.
                documentRules = documentRules.Where(r => r.ApplyTo != ApplyTo.Departments || (r.ApplyTo == ApplyTo.Departments && r.RuleDepartments.Select(x => x.ToLower()).Contains(department))).ToList();

                var parameters = new ProcessMergeSumbissionParameters
                {
                    Batch = _mapper.GetMappedObject<PostBatch, PostBatchParameters>(batch),
                    Attachments = attachmentList,
                    ProcessingInfo = processingInfo,
                    DocumentRules = documentRules.Select(x => _mapper.GetMappedObject<DocumentRuleModel, DocumentRuleParameter>(x)).ToList()
                };
                
                // Json.NET skips properties that would loop back to an object already being
                // serialized, instead of throwing on reference cycles in the parameter graph.
                var input = JsonConvert.SerializeObject(parameters,
                    new JsonSerializerSettings()
                    {
                        ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
                    });

                // StartExecution returns once the execution has been started, with its ARN, not
                // when the state machine finishes.
                var result = _amazonStepFunctionsClient.StartExecution(new StartExecutionRequest()
                {
                    Input = input, //parameters string
                    StateMachineArn = ProcessDocumentStateMachine
                });

                // Saving the execution ARN and PreflightingCompleted marks the submission as
                // dispatched; WaitForResult then waits on this status until TotalItemsCount is
                // written.
                documentSubmission.ExecutionArn = result.ExecutionArn;
                documentSubmission.StatusId = (int)DocumentSubmissionStatusTypes.PreflightingCompleted;
                _documentSubmissionManager.Update(documentSubmission);

                // Logged when the execution has been started, not when the merge itself has run.
                _logger.LogInfo($"Merge completed: {documentSubmission.Id}.");
            }
            catch (Exception ex)
            {
                _logger.LogError($"Merge error. SubmissionId: {documentSubmission.Id}.", ex);
            }
        }

        /// <summary>
        /// Process Split and Regular types using AWS Lambda
        /// </summary>
        /// <param name="documentSubmission"></param>
        private void InvokeProcessSplitAndRegularHandler(DocumentSubmissionModel documentSubmission)
        {
            try
            {
                _logger.LogInfo($"Start processing {documentSubmission.Id}.");

                // create parameters for lambda
                var parameters = new ProcessDocumentSubmissionParameters
                {
                    DocumentSubmissionId = documentSubmission.Id
                };

                // The StatusId logged here is the value from when Invoke loaded and mapped the
                // submission.
                _logger.LogInfo($"ProcessDocumentSubmission invoke started. DocumentSubmissionId: {documentSubmission.Id}, StatusId: {documentSubmission.StatusId}");
                // create lambda request
                var request = CreateInvokeRequest(parameters);
                // invoke lambda; it is not awaited, so a failed invocation is logged when it ends
                _amazonLambdaClient.InvokeAsync(request).ContinueWith(t => _logger.LogError($"Error while invoking processing document submission {documentSubmission.Id}.", t.Exception),
                    TaskContinuationOptions.OnlyOnFaulted);

                // Re-read straight after dispatch; since the Lambda call is not awaited, the
                // logged status may not yet show any processing.
                var updatedDocumentSubmission = _documentSubmissionManager.GetById(documentSubmission.Id);

                _logger.LogInfo($"ProcessDocumentSubmission invoke completed. DocumentSubmissionId: {documentSubmission.Id}, StatusId: {updatedDocumentSubmission.StatusId}");
            }
            catch (Exception ex)
            {
                // Catches only failures raised while building or starting the call; failures of
                // the Lambda call itself reach the continuation above.
                _logger.LogError($"Error while invoking processing document submission {documentSubmission.Id}.", ex);
            }
        }

        /// <summary>
        /// Creates a lambda invoke request parameter
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private InvokeRequest CreateInvokeRequest(ProcessDocumentSubmissionParameters parameters)
        {
            // RequestResponse is Lambda's synchronous invocation type, but the returned task is
            // not awaited, so Invoke does not block on the function; the payload carries only the
            // submission id.
            var request = new InvokeRequest
            {
                FunctionName = ProcessDocumentSubmissionFunctionName,
                InvocationType = InvocationType.RequestResponse,
                Payload = JsonConvert.SerializeObject(parameters)
            };

            return request;
        }

        /// <summary>
        /// Creates error response based on file errors
        /// </summary>
        /// <param name="documentSubmissionId"></param>
        /// <returns></returns>
        private ProcessDocumentSubmissionResult CreateError(int documentSubmissionId)
        {
            var errors = _documentSubmissionManager.GetErrors(documentSubmissionId).ToList();

            // Error rows already written are returned at once as a 417 with their count.
            if (errors.Any())
            {
                return new ProcessDocumentSubmissionResult
                {
                    StatusCode = 417,
                    Response = new SuccessResponse
                    {
                        FileErrors = errors,
                        Errors = errors.Count()
                    }
                };
            }
            else
            {
                // With no error rows yet, this polls every 200 ms on a fresh stopwatch, for up to
                // the configured seconds, until some appear.
                var stopWatch = new Stopwatch();
                stopWatch.Start();

                var totalWaitingTimeInMilliseconds = TimeSpan.FromSeconds(AmazonLambdaWaitingTimeInSeconds).TotalMilliseconds;
                // 200 ms, twice the interval WaitForResult uses between reads.
                var waitingTimeInMilliseconds = TimeSpan.FromSeconds(.2).Milliseconds;

                // waits until the errors is managed by the amazon lambda
                while (!errors.Any())
                {
                    System.Threading.Thread.Sleep(waitingTimeInMilliseconds);
                    errors = _documentSubmissionManager.GetErrors(documentSubmissionId).ToList();
                    if (stopWatch.ElapsedMilliseconds > totalWaitingTimeInMilliseconds && !errors.Any())
                    {
                        stopWatch.Stop();
                        // With still no error rows after the budget, the result carries only a
                        // generic message and no Response object.
                        return new ProcessDocumentSubmissionResult
                        {
                            StatusCode = 417,
                            Message = "Oops! Something went wrong with this item. Please contact Support for more details"
                        };
                    }
                }

                // return errors
                return new ProcessDocumentSubmissionResult
                {
                    StatusCode = 417,
                    Response = new SuccessResponse
                    {
                        FileErrors = errors,
                        Errors = errors.Count()
                    }
                };
            }
        }

        /// <summary>
        /// Creates a processed item response
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="postItemModel"></param>
        /// <returns></returns>
        private ProcessedItem CreateProcessedItemResponse(int itemId, PostItemModel postItemModel, string batchIdFromClient)
        {
            var processedItem = new ProcessedItem();
            
            // The batch is looked up again for every processed item, so a response with several
            // items makes one batch lookup per item.
            var batch = _postAPIManager.GetPostBatchId(batchIdFromClient);

            // Envelope layout depends on the item's page count and the batch's duplex and
            // EasyMailer flags; only its must-zone values reach the response.
            var envelopeConfiguration = _configurationManager.GetEnvelopeConfiguration(postItemModel.PageCount, batch.IsDuplex, batch.IsEasyMailer);

            processedItem.MustZoneX = envelopeConfiguration.AddressConfiguration.MustZoneX;
            processedItem.MustZoneY = envelopeConfiguration.AddressConfiguration.MustZoneY;
            processedItem.MustZoneHeight = envelopeConfiguration.AddressConfiguration.MustZoneHeight;
            processedItem.MustZoneWidth = envelopeConfiguration.AddressConfiguration.MustZoneWidth;
            processedItem.ItemId = itemId;
            processedItem.ItemPDFKey = postItemModel.PDFId;
            processedItem.StatusId = postItemModel.StatusId;
            // The item's Cost is returned as the amount without VAT.
            processedItem.AmountWithoutVAT = postItemModel.Cost;
            processedItem.URN = postItemModel.UniqueNumberReference;

            return processedItem;
        }
    }
}
