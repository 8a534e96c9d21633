/*
 * Builds and submits the daily eManifest to the Royal Mail poster-upload service for fulfilled
 * post items, then marks those items as handed over and reports the outcome by email and Slack.
 * UploadDailyManifest drives the process: it creates a manifest, splits the domestic items into
 * first-class C5, first-class C4 and second-class C4 groups, and sends each group as batches of up
 * to 1000 items. It then reviews the manifest against the expected item count and confirms it.
 * Every remote step goes through ExecuteWithRetry, which on final failure calls HandleError. The
 * instance fields ManifestId and ManifestItemsCount carry the current run's progress into that
 * error report.
 */
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.BL.RoyalMail;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using Slack.Webhooks;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Mail;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;

namespace ElnoLix.BL.Managers
{
    public class EManifestManager : BaseManager, IEManifestManager
    {
        /// <summary>
        /// These static values are read from app settings when the type is first initialised, so a
        /// missing or non-numeric setting makes int.Parse throw and the class unusable
        /// (TypeInitializationException) before any method runs.
        /// </summary>
        private static readonly int PosterUploadParticipantId = int.Parse(System.Configuration.ConfigurationManager.AppSettings["PosterUploadParticipantId"]);
        private static readonly int PosterUploadSupplyChainId = int.Parse(System.Configuration.ConfigurationManager.AppSettings["PosterUploadSupplyChainId"]);
        private static readonly string SAPAccountNo = System.Configuration.ConfigurationManager.AppSettings["SAPAccountNo"];
        private static readonly string ManifestEmail = System.Configuration.ConfigurationManager.AppSettings["ManifestEmail"];
        private static readonly string customNotificationsSender = System.Configuration.ConfigurationManager.AppSettings["customNotificationsSender"];
        private static readonly string SlackWebhookUrl = System.Configuration.ConfigurationManager.AppSettings["SlackWebhookUrl"];
        /// <summary>
        /// Every poster-upload response is treated as successful only when its ResponseCode equals
        /// this value; any other code makes the calling step throw.
        /// </summary>
        private static readonly int RoyalMailSuccessCode = 0;

        /// <summary>
        /// Set once the manifest exists, so HandleError can query how many items reached the
        /// service. Neither this nor ManifestItemsCount is cleared at the start of
        /// UploadDailyManifest, so a later run on the same instance starts with the previous run's
        /// values.
        /// </summary>
        private int? ManifestId = null;
        /// <summary>
        /// Number of items meant for the manifest; HandleError subtracts the submitted count from
        /// it to report pending items.
        /// </summary>
        private int ManifestItemsCount = 0;

        private readonly IPosterUpload _posterUpload;
        private readonly IPostItemBatchManager _postItemBatchManager;
        private readonly IRoyalMailManifestManager _royalMailManifestManager;
        private readonly IPostItemStatusManager _postItemStatusManager;
        private readonly EmailManager _emailManager;
        private readonly NLogLogger _logger;
        private readonly ISlackClient _slackClient;

        /// <summary>
        /// Slack client and logger are built here from configuration rather than injected, so every
        /// instance posts to the configured webhook URL.
        /// </summary>
        public EManifestManager(IPosterUpload posterUpload,
                                IPostItemBatchManager postItemBatchManager,
                                IRoyalMailManifestManager royalMailManifestManager,
                                IPostItemStatusManager postItemStatusManager,
                                EmailManager emailManager)
        {
            _posterUpload = posterUpload;
            _postItemBatchManager = postItemBatchManager;
            _royalMailManifestManager = royalMailManifestManager;
            _postItemStatusManager = postItemStatusManager;
            _emailManager = emailManager;

            _slackClient = new SlackClient(SlackWebhookUrl);
            _logger = new NLogLogger("eManifest_manager");
        }

        async public Task UploadDailyManifest()
        {
            try
            {
                // Nothing happens on a non-working day as judged by the base class helper with its
                // Holidays list; no manifest, hand-over or notification is produced.
                if (IsWorkingDay(Holidays, DateTime.UtcNow))
                {
                    // Materialised once, so every filter below and the final hand-over work from
                    // the same snapshot of fulfilled items.
                    var fulfilledItems = _postItemBatchManager.GetFulfilledItems().ToList();

                    // On final failure ExecuteWithRetry has already sent the error notification
                    // and returns null, which skips the whole run including the hand-over.
                    ElnoLix.DL.Entities.RoyalMailManifest manifest = await ExecuteWithRetry(() => CreateManifest(), "CreateManifest");
                    if (manifest != null)
                    {
                        ManifestId = manifest.ManifestId;
                        bool success = true;

                        try
                        {
                            var manifestItems = fulfilledItems.Where(x => x.DestinationCode != DestinationCode.International && x.DestinationCode != DestinationCode.ChannelIslands)
                                                              .Where(x => (!(x.PostBatch.IsSecondClass && x.Envelope == "C5") || x.Weight > 100)).ToList(); // Second class C5 envelopres under 100g are not eligible for EBS RM S Post 
                            // Stored before any batch is sent, so an error report from a later
                            // step can compute pending items against this total.
                            ManifestItemsCount = manifestItems.Count;
                            // International and Channel Islands items are only counted for the
                            // report; they never enter a batch but are still handed over in the
                            // finally block.
                            var internationalItemsCount = fulfilledItems.Where(x => x.DestinationCode == DestinationCode.International || x.DestinationCode == DestinationCode.ChannelIslands).Count();
                            // C5 envelopes up to 100g go out as format "1"; heavier C5 items fall
                            // into firstClassC4 and are sent as format "2" with the larger
                            // envelopes.
                            var firstClassC5 = manifestItems.Where(x => x.PostBatch.IsFirstClass && x.Envelope == "C5" && x.Weight <= 100);
                            var firstClassC4 = manifestItems.Where(x => x.PostBatch.IsFirstClass && (x.Envelope != "C5" || x.Weight > 100));
                            // Unlike the other groups this is taken from fulfilledItems;
                            // manifestItems already excludes these items, so the group is used
                            // only in the summary counts and is never submitted.
                            var secondClassC5 = fulfilledItems.Where(x => x.PostBatch.IsSecondClass && x.Envelope == "C5" && x.Weight <= 100
                                                                          && x.DestinationCode != DestinationCode.International && x.DestinationCode != DestinationCode.ChannelIslands); // Second class C5 envelopres under 100g are NOT eligible for International destinations
                            // Uses !IsFirstClass rather than IsSecondClass, so any item whose
                            // batch is not first class lands here when it is not a light C5.
                            var secondClassC4 = manifestItems.Where(x => !x.PostBatch.IsFirstClass && (x.Envelope != "C5" || x.Weight > 100));

                            // Each step runs only when the previous one returned true. A false
                            // result means ExecuteWithRetry or a nested retry already reported the
                            // error, so the chain simply stops without throwing.
                            success = await ExecuteWithRetry(() => CreateBatches(manifest, firstClassC5, isFirstClass: true, format: "1"), "CreateBatches");
                            if (success)
                            {
                                success = await ExecuteWithRetry(() => CreateBatches(manifest, firstClassC4, isFirstClass: true, format: "2"), "CreateBatches");

                                if (success)
                                {
                                    success = await ExecuteWithRetry(() => CreateBatches(manifest, secondClassC4, isFirstClass: false, format: "2"), "CreateBatches");

                                    if (success)
                                    {
                                        // Review compares the service's batch totals with
                                        // manifestItems, which is the same set that was split into
                                        // the three submitted groups.
                                        success = await ExecuteWithRetry(() => ReviewManifest(manifest, manifestItems), "ReviewManifest");

                                        if (success)
                                        {
                                            success = await ExecuteWithRetry(() => ConfirmManifest(manifest), "ConfirmManifest");

                                            if (success)
                                            {
                                                if (success)
                                                {
                                                    // This local holds the count of all fulfilled items
                                                    // and fills the fulfilledItemsCount parameter of the
                                                    // formatters; the manifestItemsCount parameter
                                                    // receives manifestItems.Count().
                                                    var manifestItemsCount = fulfilledItems.Count;
                                                    _logger.LogInfo($"eManifest successfully submitted. Fulfilled items: {manifestItemsCount}. Manifest items: {manifestItems.Count}. International items: {internationalItemsCount}.");

                                                    SendEmailNotification($"eManifest successfully submitted.",
                                                                          FormatEmailMessage(manifest, firstClassC4, firstClassC5, secondClassC4, secondClassC5, internationalItemsCount, manifestItemsCount, manifestItems.Count()));

                                                    await SendSlackNotification(FormatSlackMessage(manifest, firstClassC4, firstClassC5, secondClassC4, secondClassC5, internationalItemsCount, manifestItemsCount, manifestItems.Count()),
                                                                                ":tada:");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Runs whenever a manifest was created, whether batching, review and
                            // confirmation succeeded or not, and moves every fulfilled item,
                            // including ones never submitted. An exception from the try block
                            // still reaches the outer catch after this completes.
                            await ExecuteWithRetry(() => MoveItemsToHandedOver(fulfilledItems), "MoveItemsToHandedOver");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only by exceptions that escape ExecuteWithRetry, for example from
                // notification sending or IsWorkingDay; failures inside retried steps are reported
                // there instead.
                _logger.LogError("Error while creating eManifest", ex);
                await HandleError(ex);
            }
        }

        private string FormatSlackMessage(ElnoLix.DL.Entities.RoyalMailManifest manifest, IEnumerable<PostItem> firstClassC4, IEnumerable<PostItem> firstClassC5, IEnumerable<PostItem> secondClassC4, IEnumerable<PostItem> secondClassC5, int internationalItemsCount, int fulfilledItemsCount, int manifestItemsCount)
        {
            // Slack markup: asterisks for bold, underscores for italic, ">" to quote each indented
            // line and a plain newline.
            return FormatMessage(manifest, firstClassC4, firstClassC5, secondClassC4, secondClassC5, internationalItemsCount, fulfilledItemsCount, manifestItemsCount, includeEmoji: true, "*", "*", "_", "_", ">", "\n");
        }

        private string FormatEmailMessage(ElnoLix.DL.Entities.RoyalMailManifest manifest, IEnumerable<PostItem> firstClassC4, IEnumerable<PostItem> firstClassC5, IEnumerable<PostItem> secondClassC4, IEnumerable<PostItem> secondClassC5, int internationalItemsCount, int fulfilledItemsCount, int manifestItemsCount)
        {
            // Email markup is HTML, with no quote marker and <br /> for line breaks, matching the
            // HTML body set in SendEmailNotification.
            return FormatMessage(manifest, firstClassC4, firstClassC5, secondClassC4, secondClassC5, internationalItemsCount, fulfilledItemsCount, manifestItemsCount, includeEmoji: false, "<b>", "</b>", "<i>", "</i>", "", "<br />");
        }

        /// <summary>
        /// Fills a template containing placeholder tokens, then swaps the tokens for the caller's
        /// markup. Each weight line shows count × truncated average. DefaultIfEmpty(0) keeps
        /// Average from throwing on an empty group, so an empty group prints "0 x 0 g"; weights 80
        /// and 95 give 87.5, printed as 87.
        /// </summary>
        private string FormatMessage(ElnoLix.DL.Entities.RoyalMailManifest manifest, 
                                     IEnumerable<PostItem> firstClassC4, 
                                     IEnumerable<PostItem> firstClassC5, 
                                     IEnumerable<PostItem> secondClassC4, 
                                     IEnumerable<PostItem> secondClassC5, 
                                     int internationalItemsCount, 
                                     int fulfilledItemsCount, 
                                     int manifestItemsCount, 
                                     bool includeEmoji,
                                     string boldOpeningTag,
                                     string boldClosingTag,
                                     string italicOpeningTag,
                                     string italicClosingTag,
                                     string blockQuoteTag,
                                     string newLine)
        {
            // The C4 "under 100g" lines can only contain non-C5 envelopes, because C5 items up to
            // 100g were put in the C5 groups. The last band counts every item above 250g.
            var text = $@"{(includeEmoji ? ":tada: :tada: :tada: :tada: :tada:" : "")}
[bold]eManifest successfully submitted.[/bold]
{manifest}

Fulfilled items: [bold]{fulfilledItemsCount}[/bold]. Manifest items: [bold]{manifestItemsCount}[/bold]. International items: [bold]{internationalItemsCount}[/bold].

[bold]1st Class:[/bold]
[blockquote][italic]EBR > 1st Class C5[/italic]
[blockquote]{firstClassC5.Count()} x {(int)(firstClassC5.Select(x => x.Weight).DefaultIfEmpty(0).Average())} g
[blockquote]
[blockquote][italic]EBR > 1st Class C4, under 100g[/italic]
[blockquote]{firstClassC4.Where(x => x.Weight <= 100).Count()} x {(int)(firstClassC4.Where(x => x.Weight <= 100).Select(x => x.Weight).DefaultIfEmpty(0).Average())} g
[blockquote]
[blockquote][italic]EBR > 1st Class C4, 101g - 250g[/italic]
[blockquote]{firstClassC4.Where(x => x.Weight > 100 && x.Weight <= 250).Count()} x {(int)(firstClassC4.Where(x => x.Weight > 100 && x.Weight <= 250).Select(x => x.Weight).DefaultIfEmpty(0).Average())} g
[blockquote]
[blockquote][italic]EBR > 1st Class C4, 251g - 500g[/italic]
[blockquote]{firstClassC4.Where(x => x.Weight > 250).Count()} x {(int)(firstClassC4.Where(x => x.Weight > 250).Select(x => x.Weight).DefaultIfEmpty(0).Average())} g
[blockquote]
[blockquote][italic]Total 1st Class items [/italic]
[blockquote]{firstClassC4.Count() + firstClassC5.Count()}


[bold]2nd Class:[/bold]
[blockquote][italic]EBS > 2nd Class C5[/italic]
[blockquote]{secondClassC5.Count()} x {(int)(secondClassC5.Select(x => x.Weight).DefaultIfEmpty(0).Average())} g
[blockquote]
[blockquote][italic]EBS > 2nd Class C4, under 100g[/italic]
[blockquote]{secondClassC4.Where(x => x.Weight <= 100).Count()} x {(int)(secondClassC4.Where(x => x.Weight <= 100).Select(x => x.Weight).DefaultIfEmpty(0).Average())} g
[blockquote]
[blockquote][italic]EBS > 2nd Class C4, 101g - 250g[/italic]
[blockquote]{secondClassC4.Where(x => x.Weight > 100 && x.Weight <= 250).Count()} x {(int)(secondClassC4.Where(x => x.Weight > 100 && x.Weight <= 250).Select(x => x.Weight).DefaultIfEmpty(0).Average())} g
[blockquote]
[blockquote][italic]EBS > 2nd Class C4, 251g - 500g[/italic]
[blockquote]{secondClassC4.Where(x => x.Weight > 250).Count()} x {(int)(secondClassC4.Where(x => x.Weight > 250).Select(x => x.Weight).DefaultIfEmpty(0).Average())} g
[blockquote]
[blockquote][italic]Total 2nd Class items[/italic]
[blockquote]{secondClassC4.Count() + secondClassC5.Count()}
";
            // Newlines are replaced last, so the tags substituted before it are not affected; for
            // email "<br />" is inserted for each line break in the template.
            return text.Replace($"[bold]", boldOpeningTag)
                      .Replace($"[/bold]", boldClosingTag)
                      .Replace($"[italic]", italicOpeningTag)
                      .Replace($"[/italic]", italicClosingTag)
                      .Replace($"[blockquote]", blockQuoteTag)
                      .Replace("\n", newLine);
        }

        /// <summary>
        /// Catches its own exceptions and returns false instead of throwing, so ExecuteWithRetry
        /// does not retry a failed status update and no error notification is sent for it; only the
        /// log records it.
        /// </summary>
        private Task<bool> MoveItemsToHandedOver(List<PostItem> fulfilledItems)
        {
            _logger.LogInfo($"Starting MoveItemsToHandedOver. Fulfilled items count: {fulfilledItems.Count()}");
            try
            {
                _postItemStatusManager.SetPostItemProductionStatus(fulfilledItems,
                                                                   ProductionStatusTypes.HandedOver);

                _logger.LogInfo($"MoveItemsToHandedOver successful. Fulfilled items count: {fulfilledItems.Count()}");
             }
            catch (Exception ex)
            {
                _logger.LogError($"Error moving items to fulfilled.", ex);
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Throws on any mismatch so ExecuteWithRetry retries the review. For example, 2500
        /// expected items against batch totals of 1000 + 1000 fails until the service reports 2500.
        /// </summary>
        async private Task<bool> ReviewManifest(ElnoLix.DL.Entities.RoyalMailManifest manifest, IEnumerable<PostItem> fulfilledItems)
        {
            _logger.LogInfo($"Staring ReviewManifest. Manifest: {Newtonsoft.Json.JsonConvert.SerializeObject(manifest)}");

            var reviewManifestRequest = new ReviewManifestRequest
            {
                ManifestId = manifest.ManifestId
            };
            var manifestReview = await _posterUpload.ReviewManifestAsync(reviewManifestRequest);

            if (manifestReview.ResponseCode == RoyalMailSuccessCode && manifestReview.Manifest.Batches.Sum(b => b.ItemCount) == fulfilledItems.Count())
            {
                _logger.LogInfo($"Manifest successfully reviewed: {manifest.ManifestId}");
                return true;
            }
            else
            {
                // The doubled braces survive interpolation as {0} and {1}, so one template serves
                // both the log entry, which gets the full JSON, and the exception, which gets the
                // shorter ToString and service error that later appear in notifications.
                var rawErrorMessage = $"Manifest review failed.\n{{0}}\nManifest review: {{1}}\nNumber of items fulfilled: {fulfilledItems.Count()}";
                _logger.LogError(string.Format(rawErrorMessage, Newtonsoft.Json.JsonConvert.SerializeObject(manifest),
                                                                $"Review manifest response: {Newtonsoft.Json.JsonConvert.SerializeObject(manifestReview)}"));
                throw new Exception(string.Format(rawErrorMessage, manifest.ToString(),
                                                                   manifestReview.ErrorMessage));
            }
        }


        /// <summary>
        /// The local manifest record is updated only after the service accepts the confirmation, so
        /// a failed confirm leaves the stored manifest unconfirmed.
        /// </summary>
        async private Task<bool> ConfirmManifest(ElnoLix.DL.Entities.RoyalMailManifest manifest)
        {
            _logger.LogInfo($"Staring ConfirmManifest. Manifest: {Newtonsoft.Json.JsonConvert.SerializeObject(manifest)}");

            var confirmManifestRequest = new ConfirmManifestRequest
            {
                ManifestId = manifest.ManifestId
            };
            var manifestConfirmed = await _posterUpload.ConfirmManifestAsync(confirmManifestRequest);

            if (manifestConfirmed.ResponseCode == RoyalMailSuccessCode)
            {
                // Called at most once per successful response; if this local update throws,
                // ExecuteWithRetry re-sends the confirm request to the service.
                _royalMailManifestManager.ConfirmManifest(manifest);
                _logger.LogInfo($"Manifest successfully confirmed: {manifest.ManifestId}");
                return true;
            }
            else
            {
                var rawErrorMessage = $"Manifest is not confirmed.\n{{0}}\n{{1}}";
                _logger.LogError(string.Format(rawErrorMessage, Newtonsoft.Json.JsonConvert.SerializeObject(manifest),
                                                                $"Confirm manifest response: {Newtonsoft.Json.JsonConvert.SerializeObject(manifestConfirmed)}"));
                throw new Exception(string.Format(rawErrorMessage, manifest.ToString(),
                                                                   manifestConfirmed.ErrorMessage));
            }
        }

        /// <summary>
        /// Submission and handover are both set to today's UTC date, taken once so both fields and
        /// the request agree even across midnight.
        /// </summary>
        async private Task<ElnoLix.DL.Entities.RoyalMailManifest> CreateManifest()
        {
            _logger.LogInfo("Starting CreateManifest..");

            var utcNowDate = DateTime.UtcNow.Date;
            var createManifestRequest = new CreateManifestRequest
            {
                ParticipantId = PosterUploadParticipantId,
                SupplyChainId = PosterUploadSupplyChainId,
                SAPAccountNo = SAPAccountNo,
                SubmissionDate = utcNowDate,
                HandoverDate = utcNowDate
            };
            var manifestResponse = await _posterUpload.CreateManifestAsync(createManifestRequest);

            if (manifestResponse.ResponseCode == RoyalMailSuccessCode)
            {
                var royalMailManifest = new ElnoLix.DL.Entities.RoyalMailManifest
                {
                    ParticipantId = PosterUploadParticipantId,
                    SupplyChainId = PosterUploadSupplyChainId,
                    SubmissionDate = utcNowDate,
                    HandoverDate = utcNowDate,
                    ManifestId = manifestResponse.ManifestId,
                    SubmissionDeadline = manifestResponse.SubmissionDeadline,
                    StatusId = 1,
                    ResponseCode = manifestResponse.ResponseCode,
                    ErrorMessage = manifestResponse.ErrorMessage,
                    CreatedDate = DateTime.UtcNow
                };
                _logger.LogInfo("Create manifest successful: " + Newtonsoft.Json.JsonConvert.SerializeObject(royalMailManifest));

                // Returns the entity produced by the manifest manager, and UploadDailyManifest
                // reads ManifestId from that returned object.
                return _royalMailManifestManager.CreateRoyalMailManifest(royalMailManifest);
            }
            else
            {
                var rawErrorMessage = $"Error while creating eManifest.\n{{0}}";
                _logger.LogError(string.Format(rawErrorMessage, $"Create Manifest response: { Newtonsoft.Json.JsonConvert.SerializeObject(manifestResponse) }"));
                // Throwing here lets ExecuteWithRetry make up to three attempts before giving up
                // and reporting the error.
                throw new Exception(string.Format(rawErrorMessage, manifestResponse.ErrorMessage));
            }
		}


        /// <summary>
        /// Sends the items in chunks of 1000, each as its own create, append and submit cycle, with
        /// every call retried separately. The first failed chunk stops the loop and returns false,
        /// and chunks already submitted stay on the manifest.
        /// </summary>
        async private Task<bool> CreateBatches(ElnoLix.DL.Entities.RoyalMailManifest manifest, IEnumerable<PostItem> postItems, bool isFirstClass, string format)
        {
            _logger.LogInfo($"Starting CreateBatches... isFirstClass: {isFirstClass}, format: {format}, items count: {postItems.Count()}");

            int batchSize = 1000;
            // One extra iteration is always added. For example, 2500 items give 3 passes of 1000,
            // 1000 and 500, while 2000 items give 3 passes whose last is empty and skipped by the
            // Any check. An empty group runs one empty pass and returns true.
            var batchesCount = postItems.Count() / batchSize + 1;
            for (int batchNumber = 0; batchNumber < batchesCount; batchNumber++)
            {
                // batchItems is a lazy query over postItems, so it is re-evaluated by each later
                // Count and Select, which relies on postItems not changing during the loop.
                var batchItems = postItems.Skip(batchNumber * batchSize).Take(batchSize);
                if (batchItems.Any())
                {
                    var createBatchResponse = await ExecuteWithRetry(() => CreateBatchRequest(manifest), "CreateBatchRequest");
                    // Null means the nested ExecuteWithRetry already reported the failure.
                    // Returning false rather than throwing keeps the outer retry around
                    // CreateBatches from re-running the whole group.
                    if (createBatchResponse == null)
                        return false;

                    var appendResponse = await ExecuteWithRetry(() => AppendToBatch(createBatchResponse.BatchId,
                                                                                    batchItems,
                                                                                    isFirstClass,
                                                                                    format), "AppendToBatch");
                    if (appendResponse == null)
                        return false;

                    var success = await ExecuteWithRetry(() => SubmitBatch(manifest, createBatchResponse.BatchId, batchItems), "SubmitBatch");
                    if (!success)
                        return false;
                }
            }
            _logger.LogInfo("CreateBatches successful");

            return true;
        }

        /// <summary>
        /// The batch is saved locally against the manifest only after the service accepts it, so
        /// local records list only submitted batches.
        /// </summary>
        async private Task<bool> SubmitBatch(ElnoLix.DL.Entities.RoyalMailManifest manifest, int royalMailBatchId, IEnumerable<PostItem> batchItems)
        {
            _logger.LogInfo($"Starting SubmitBatch. Batch Id: {royalMailBatchId}");

            var submitBatchRequest = new SubmitBatchRequest
            {
                BatchId = royalMailBatchId,
                TotalItemCount = batchItems.Count()
            };
            var submitBatchResponse = await _posterUpload.SubmitBatchAsync(submitBatchRequest);

            if (submitBatchResponse.ResponseCode == RoyalMailSuccessCode)
            {
                _royalMailManifestManager.SaveManifestBatch(manifest, royalMailBatchId, batchItems);

                _logger.LogInfo($"Batch successfully submitted. {royalMailBatchId}");
                return true;
            }
            else
            {
                var rawErrorMessage = $"Error while submitting batch.\n{{0}}\n{{1}}";
                _logger.LogError(string.Format(rawErrorMessage, Newtonsoft.Json.JsonConvert.SerializeObject(manifest),
                                                                $"Batch submit response: {Newtonsoft.Json.JsonConvert.SerializeObject(submitBatchResponse)}"));
                throw new Exception(string.Format(rawErrorMessage, manifest.ToString(),
                                                                   submitBatchResponse.ErrorMessage));
            }
        }

        async private Task<AppendToBatchResponse> AppendToBatch(int batchId, IEnumerable<PostItem> batchItems, bool isFirstClass, string format)
        {
            _logger.LogInfo($"Startig AppendToBatch...");

            // BlockCount and Items are built from the same chunk, so the declared count matches
            // the number of items sent.
            var appendToBatchRequest = new AppendToBatchRequest
            {
                BatchId = batchId,
                BlockCount = batchItems.Count(),
                Items = GetBatchItems(batchItems, isFirstClass, format)
            };
            var appendToBatchResponse = await _posterUpload.AppendToBatchAsync(appendToBatchRequest);

            if (appendToBatchResponse.ResponseCode == RoyalMailSuccessCode)
            {
                _logger.LogInfo("Append to batch successful: " + Newtonsoft.Json.JsonConvert.SerializeObject(appendToBatchResponse));
                return appendToBatchResponse;
            }
            else
            {
                var rawErrorMessage = $"Append to batch failed.\nBatchId: {batchId} {{0}}";
                _logger.LogError(string.Format(rawErrorMessage, $"Append to batch response: {Newtonsoft.Json.JsonConvert.SerializeObject(appendToBatchResponse)}"));
                // Also reached when GetBatchItems throws before the request is sent, for example
                // on a MailmarkItemId that int.Parse cannot read; either way ExecuteWithRetry
                // retries the whole append.
                throw new Exception(string.Format(rawErrorMessage, appendToBatchResponse.ErrorMessage));
            }
        }

        async private Task<CreateBatchResponse> CreateBatchRequest(ElnoLix.DL.Entities.RoyalMailManifest manifest)
        {
            _logger.LogInfo($"Starting CreateBatch...");

            var createBatchRequest = new CreateBatchRequest
            {
                ManifestId = manifest.ManifestId,
                SupplyChainId = PosterUploadSupplyChainId
            };
            var batchResponse = await _posterUpload.CreateBatchAsync(createBatchRequest);

            if (batchResponse.ResponseCode == RoyalMailSuccessCode)
            {
                _logger.LogInfo("Batch created: " + Newtonsoft.Json.JsonConvert.SerializeObject(batchResponse));
                return batchResponse;
            }
            else
            {
                var rawErrorMessage = $"Error while creating batch.\nManifest {{0}} {{1}}";
                _logger.LogError(string.Format(rawErrorMessage, Newtonsoft.Json.JsonConvert.SerializeObject(manifest),
                                                                $"Batch response: {Newtonsoft.Json.JsonConvert.SerializeObject(batchResponse)}"));
                throw new Exception(string.Format(rawErrorMessage, manifest.ToString(),
                                                                   batchResponse.ErrorMessage));
            }
        }

        /// <summary>
        /// Maps each post item to a poster-upload item. Product and class come from the first-class
        /// flag, and format is passed through from the caller's group.
        /// </summary>
        private ElnoLix.BL.RoyalMail.Item[] GetBatchItems(IEnumerable<PostItem> batchItems, bool isFirstClass, string format)
        {
            string prodcut = isFirstClass ? "EBR" : "EBS";
            string classType = isFirstClass ? "1" : "2";

            return batchItems.Select((item, index) =>
                                new ElnoLix.BL.RoyalMail.Item
                                {
                                    EIBItemId = int.Parse(item.MailmarkItemId),
                                    Product = prodcut,
                                    Format = format,
                                    Class = classType,
                                    Weight = (int)item.Weight,
                                    ContainerType = "TRAY",
                                    MailType = "2",
                                    Machinable = "E",
                                    NumberOfAddressLines = 4,
                                    PostCode = item.PostCode,
                                    DPS = item.DeliveryPointSuffix
                                }).ToArray();
        }

        /// <summary>
        /// Builds the failure report, sends it by email and then by Slack. When a manifest exists,
        /// it asks the service for the submitted total so that pending = ManifestItemsCount −
        /// submitted. For example, 2500 manifest items with two batches of 1000 accepted report
        /// 2000 submitted and 500 pending.
        /// </summary>
        async private Task HandleError(Exception ex, string actionName = "General", string message = "Something went wrong with eManifest submission.")
        {
            int submittedItemsCount = 0;
            if (ManifestId != null)
            {
                var reviewManifestRequest = new ReviewManifestRequest
                {
                    ManifestId = ManifestId.Value
                };
                // This review call has no retry and no try/catch of its own; an exception here
                // propagates to the caller before any notification is sent.
                var manifestReview = await _posterUpload.ReviewManifestAsync(reviewManifestRequest);
                submittedItemsCount = manifestReview.Manifest.Batches.Sum(b => b.ItemCount);
            }

            // Built as HTML for email, then converted for Slack by swapping bold tags for
            // asterisks and <br /> for newlines. The \r\n pairs stay in both versions.
            var notificationMessage = $"{message}\r\n<br /><b>eManifestId:</b> {(ManifestId != null ? ManifestId.Value.ToString() : "N/A")}.\r\n<br /><b>Successful submitted items:</b> {submittedItemsCount}\r\n<br /><b>Pending items:</b> {ManifestItemsCount - submittedItemsCount}\r\n<br /><b>Step:</b> {actionName}\r\n<br /><b>Error:</b> {ex.Message}";
            SendEmailNotification("eManifest submission error", notificationMessage);

            string slackNotification = notificationMessage.Replace("<b>", "*")
                                                          .Replace("</b>", "*")
                                                          .Replace("<br />", "\n");
            await SendSlackNotification(":boom: :boom: :boom: :boom: :boom:\n" + slackNotification,
                                        ":boom:");
        }

        /// <summary>
        /// Sends a single-recipient HTML email using the configured manifest address and sender;
        /// delivery is left to EmailManager.
        /// </summary>
        private void SendEmailNotification(string subject, string body)
        {
            var message = new MailMessage();
            message.To.Add(ManifestEmail);
            message.From = new MailAddress(customNotificationsSender);
            message.Subject = subject;
            message.Body = body;
            message.IsBodyHtml = true;
            _emailManager.Send(message);
        }

        /// <summary>
        /// Posts to the webhook given to the client in the constructor; the emoji sets the message
        /// icon.
        /// </summary>
        async private Task SendSlackNotification(string message, string iconEmoji)
        {
            SlackMessage slackMessage = new SlackMessage
            {
                Text = message,
                IconEmoji = iconEmoji
            };
            await _slackClient.PostAsync(slackMessage);
        }

        /// <summary>
        /// Makes up to three attempts with a 10-second pause before each retry, using Thread.Sleep,
        /// which blocks the current thread. After the third failure it reports the first exception
        /// through HandleError and returns default, which is null for responses and false for bool.
        /// Nested calls can therefore each send their own error report.
        /// </summary>
        async private Task<T> ExecuteWithRetry<T>(Func<Task<T>> action, string step)
        {
            List<Exception> exceptions = new List<Exception>();
            int maxAttemptCount = 3;
            int retryIntervalInMilliseconds = 10000;
            // The counter is advanced only after a caught exception; a successful attempt returns
            // straight from inside the try.
            for (int attempted = 0; attempted < maxAttemptCount;)
            {
                try
                {
                    if (attempted > 0)
                    {
                        Thread.Sleep(retryIntervalInMilliseconds);
                    }

                    return await action();
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }

                attempted++;
            }

            _logger.LogError($"Action failed {maxAttemptCount}. Method name {step}.");
            // The first exception is reported, not the last, so notifications show what went wrong
            // on the first attempt.
            await HandleError(exceptions.FirstOrDefault(), step, "Something went wrong with eManifest submission.");

            return default;
        }
    }
}
