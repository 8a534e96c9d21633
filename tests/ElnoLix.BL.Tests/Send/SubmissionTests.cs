/*
 * Exercises the document submission life cycle. It covers creating a submission for a batch,
 * resubmitting a data item, cancelling, moving finished items to the tray, post room or error
 * room, and restarting stuck submissions. It also covers the invoker that hands submissions to a
 * Lambda function or a Step Functions execution and waits for their items. Submissions and batches
 * are seeded through the two helpers, while raw SQL sets statuses, counters and dates directly in
 * the database for the managers to read. The Lambda and Step Functions clients keep what they
 * receive in static collections that the tests inspect.
 */
using System;
using System.Linq;
using Amazon.Lambda;
using Amazon.StepFunctions;
using ElnoLix.BL.Invokers;
using ElnoLix.BL.Managers;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;
using Xunit;

namespace ElnoLix.BL.Tests.Send
{
    public class SubmissionTests : SendTest
    {
        /// <summary>
        /// The invoker's wait is read from this setting, so every wait in these tests runs out
        /// after one second.
        /// </summary>
        static SubmissionTests() => SetAppSetting("AmazonLambdaWaitingTimeInSeconds", "1");

        /// <summary>
        /// When a batch is given, the submission reuses its client batch id and the batch is linked
        /// to the submission; otherwise a new client id is made.
        /// </summary>
        private DocumentSubmission Submission(UserProfile user, PostTypes type, DocumentSubmissionStatusTypes status, PostBatch batch = null, Action<DocumentSubmission> set = null) =>
            Save(new DocumentSubmission
            {
                TypeId = (int)type, StatusId = (int)status, DocumentName = "letters.pdf", PostedByUserProfileId = user.Id,
                BatchIdFromClient = batch?.BatchIdFromClient ?? Guid.NewGuid(), CreatedDate = DateTime.UtcNow, UpdatedDate = DateTime.UtcNow
            }, s => { if (batch != null) batch.DocumentSubmission = s; set?.Invoke(s); });

        /// <summary>
        /// This original file id shows up in the merge execution input.
        /// </summary>
        private PostBatch Batch(UserProfile user) =>
            Save(new PostBatch { BatchIdFromClient = Guid.NewGuid(), PostedByUserProfileId = user.Id, SubmittedDate = DateTime.UtcNow, IsFirstClass = true, IsMono = true, IsSimplex = true, OriginalFileId = "orig.pdf" });

        [Fact]
        public void CreateLinksTheBatchAndNumbersTheAttachments()
        {
            var user = Poster();
            var batch = Batch(user);
            var model = new DocumentSubmissionModel
            {
                TypeId = (int)PostTypes.Regular, DocumentName = "letter.pdf", BatchIdFromClient = batch.BatchIdFromClient.ToString(),
                PostedByUserProfile = new UserProfileModel { Id = user.Id }, OriginalFileSize = 2.5, PreflightedFileName = "pre.pdf"
            };

            // Created with two attachment names, in the order given.
            var created = new DocumentSubmissionManager().Create(model, batch.Id, new[] { "b.pdf", "a.pdf" }, DocumentSubmissionStatusTypes.PreflightedInfo);

            // Create links the batch to the new submission.
            Assert.Equal(created.Id, Db.PostBatches.AsNoTracking().Single().DocumentSubmissionId);
            // The original file size is kept as the preflighted file size.
            Assert.Equal(2.5, created.PreflightedFileSize);
            // Attachments are numbered in the order passed, not sorted by name.
            Assert.Equal(new[] { "b.pdf", "a.pdf" }, Db.DocumentSubmissionAttachments.OrderBy(a => a.OrderNumber).Select(a => a.FileName));
        }

        [Fact]
        public void ADataItemIsResubmittedWithACopyOfItsBatchAndItsItemsAreFoundInThePostRoom()
        {
            var user = Poster();
            var batch = Batch(user);
            // This is saved along with the submission below, and the copied batch must keep it.
            batch.IsColour = true;
            var original = Submission(user, PostTypes.Merge, DocumentSubmissionStatusTypes.Processed, batch);
            // The data item points at the original batch and submission and has its own PDF.
            var dataItem = Save(new DataItem { URN = "D1", PDFId = "d1.pdf", PostBatchId = batch.Id, DocumentSubmissionId = original.Id, PostedByUserProfileId = user.Id, CreatedDate = DateTime.UtcNow });
            var manager = new DocumentSubmissionManager();

            // The resubmission is flagged as created from the data item and takes the original's
            // document name.
            var created = manager.CreateDocumentSubmissionByDataItem(manager.DbContext.DataItems.Find(dataItem.Id));

            // The copy batch has the new submission's client id, the data item's PDF as its
            // original file, and the original's colour choice and poster.
            var copy = Db.PostBatches.AsNoTracking().Single(b => b.DocumentSubmissionId == created.Id);
            Assert.Equal((true, dataItem.Id, "letters.pdf"), (created.CreatedFromDataItem, created.DataItemId.Value, created.DocumentName));
            Assert.Equal((created.BatchIdFromClient, "d1.pdf", true, user.Id), (copy.BatchIdFromClient, copy.OriginalFileId, copy.IsColour, copy.PostedByUserProfileId));
            // This post-room item belongs to the copy batch only.
            AddPostItem(user, PostStatusTypes.PostRoom, i => { i.PostBatch = null; i.PostBatchId = copy.Id; i.PDFId = "x.pdf"; });
            Assert.True(manager.HasItemsInPostRoom(StringHelper.Base64Encode(created.Id.ToString())));
            // The original's batch has no such item.
            Assert.False(manager.HasItemsInPostRoom(StringHelper.Base64Encode(original.Id.ToString())));
        }

        [Fact]
        public void InvokerSendsRegularSubmissionsToLambdaAndWaitsForTheFirstItem()
        {
            var user = Poster();
            var batch = Batch(user);
            var submission = Submission(user, PostTypes.Regular, DocumentSubmissionStatusTypes.Received, batch);
            // Clears invocations queued earlier, so the one dequeued below belongs to this
            // submission.
            while (AmazonLambdaClient.Invocations.TryDequeue(out _)) { }
            var invoker = new ProcessDocumentSubmissionInvoker();

            // Invoke marks the received submission as Processing.
            invoker.Invoke();

            Assert.Equal((int)DocumentSubmissionStatusTypes.Processing, Db.DocumentSubmissions.AsNoTracking().Single().StatusId);
            // The invocation can arrive after Invoke returns, so the test polls for up to 5 s (50
            // × 100 ms).
            for (int i = 0; i < 50 && AmazonLambdaClient.Invocations.IsEmpty; i++) System.Threading.Thread.Sleep(100);
            Assert.True(AmazonLambdaClient.Invocations.TryDequeue(out var request));
            Assert.Equal("ProcessDocumentSubmission", request.FunctionName);
            // The payload carries the submission id.
            Assert.Contains(submission.Id.ToString(), request.Payload);

            // The function fails the file; once the wait (1 s here) is spent on a submission still Received, the error is answered.
            Db.Database.ExecuteSqlCommand("UPDATE DocumentSubmissions SET StatusId = @p0", (int)DocumentSubmissionStatusTypes.Received);
            // The recorded error is what the wait reports.
            new DocumentSubmissionManager().AddDocumentSubmissionError(submission.Id, "Invalid page dimensions", 0, 0);

            var result = invoker.WaitForResult(submission.Id);

            // 417 comes back with the file error's reason.
            Assert.Equal(417, result.StatusCode);
            Assert.Equal("Invalid page dimensions", Assert.Single(result.Response.FileErrors).Reason);

            // Processed into one item: its reference, file and the envelope's must zone are answered.
            Save(new Envelope { Name = "C5", MaxSheets = 5, CreatedDate = DateTime.UtcNow, AddressConfiguration = new AddressConfiguration { MustZoneX = 20, CreatedDate = DateTime.UtcNow } });
            // One finished item of the batch, one page long, placed in the C5 envelope saved
            // above.
            var item = AddPostItem(user, PostStatusTypes.ProcessComplete, i => { i.PostBatch = null; i.PostBatchId = batch.Id; i.PDFId = "item.pdf"; i.PageCount = 1; });
            // Counts of 1 of 1 and the Processed status let the wait return the item.
            Db.Database.ExecuteSqlCommand("UPDATE DocumentSubmissions SET StatusId = @p0, TotalItemsCount = 1, ProcessedItemsCount = 1", (int)DocumentSubmissionStatusTypes.Processed);

            var processed = Assert.Single(invoker.WaitForResult(submission.Id).Response.ProcessedItems);

            // MustZoneX comes from the C5 envelope's address configuration.
            Assert.Equal((item.UniqueNumberReference, "item.pdf", 20f), (processed.URN, processed.ItemPDFKey, processed.MustZoneX));
        }

        [Fact]
        public void ASplitWhoseItemsStallIsAnsweredWithAnErrorOnceTheWaitIsSpent()
        {
            var user = Poster();
            // Three items are expected but none exist.
            var submission = Submission(user, PostTypes.Split, DocumentSubmissionStatusTypes.ProcessingItems, Batch(user), s => s.TotalItemsCount = 3);

            // Run on a task so that a wait which never returns fails the test instead of hanging
            // it.
            var waiting = System.Threading.Tasks.Task.Run(() => new ProcessDocumentSubmissionInvoker().WaitForResult(submission.Id));

            Assert.True(waiting.Wait(TimeSpan.FromSeconds(15)), "Still waiting for the items after 15 s");
            // Once the one-second wait is spent, the answer is 417.
            Assert.Equal(417, waiting.Result.StatusCode);
        }

        [Fact]
        public void InvokerStartsAMergeWithinThePackageLimitAndCancelStopsIt()
        {
            // A finished merge holds none of the one slot; a running one does. Ids far above other tests' ones: Cancel's
            // background passes outlive the test.
            var user = Poster();
            // Poster gives this organisation's package one running submission; the running merge
            // below takes it.
            var busy = Poster(accountNumber: "AC2", email: "bob@busy.test");
            // Raw insert with a fixed id; being Processed, it doesn't count against the poster's
            // one slot.
            Db.Database.ExecuteSqlCommand("INSERT INTO DocumentSubmissions (Id, TypeId, StatusId, PostedByUserProfileId, BatchIdFromClient, ProcessedItemsCount, ErrorsCount, SingleItemTimeInMilliseconds, CreatedFromDataItem, CreatedDate) VALUES (90000, 3, @p3, @p0, @p1, 0, 0, 0, 0, @p2)", user.Id.ToString(), Guid.NewGuid().ToString(), DateTime.UtcNow, (int)DocumentSubmissionStatusTypes.Processed);
            Submission(busy, PostTypes.Merge, DocumentSubmissionStatusTypes.ProcessingItems);
            // Each poster has one merge waiting to start.
            var first = Submission(user, PostTypes.Merge, DocumentSubmissionStatusTypes.PossibleMerge, Batch(user));
            var second = Submission(busy, PostTypes.Merge, DocumentSubmissionStatusTypes.PossibleMerge, Batch(busy));

            // Only the poster with a free slot gets an execution started.
            new ProcessDocumentSubmissionInvoker().Invoke();

            var statuses = Db.DocumentSubmissions.AsNoTracking().ToDictionary(s => s.Id);
            // Started: the status moves on and an execution ARN is stored.
            Assert.Equal((int)DocumentSubmissionStatusTypes.PreflightingCompleted, statuses[first.Id].StatusId);
            Assert.Equal((int)DocumentSubmissionStatusTypes.PossibleMerge, statuses[second.Id].StatusId);
            // Executions are looked up by the stored ARN, and the input names the batch's original
            // file.
            var execution = AmazonStepFunctionsClient.Executions[statuses[first.Id].ExecutionArn];
            Assert.Contains("orig.pdf", execution.Input);
            // A merge that has not started is answered with 201 and no items.
            var waiting = new ProcessDocumentSubmissionInvoker().WaitForResult(second.Id);
            Assert.Equal(201, waiting.StatusCode);
            Assert.Empty(waiting.Response.ProcessedItems);

            // Cancel aborts the Step Functions execution.
            new DocumentSubmissionManager().Cancel(first.Id, user.Id);

            Assert.Equal("ABORTED", execution.Status);
            var late = new DocumentSubmissionManager().GetById(first.Id);
            late.StatusId = (int)DocumentSubmissionStatusTypes.Processed;
            // A later update that sets Processed doesn't replace Cancelling.
            new DocumentSubmissionManager().Update(late);
            Assert.Equal((int)DocumentSubmissionStatusTypes.Cancelling, Db.DocumentSubmissions.AsNoTracking().Single(s => s.Id == first.Id).StatusId);
        }

        [Fact]
        public void MoveItemsSendsErrorsToTheErrorRoomAndBucketAndTheRestToThePostTray()
        {
            Bucket("AmazonBucketName");
            Bucket("AmazonBucketNameError");
            var user = Poster();
            var batch = Batch(user);
            var submission = Submission(user, PostTypes.Split, DocumentSubmissionStatusTypes.Processed, batch);
            // Puts an item on the submission's batch.
            Action<PostItem> inBatch = i => { i.PostBatch = null; i.PostBatchId = batch.Id; };
            var good = AddPostItem(user, PostStatusTypes.ProcessComplete, i => { inBatch(i); i.PDFId = "good.pdf"; });
            var bad = AddPostItem(user, PostStatusTypes.ProcessComplete, i => { inBatch(i); i.PDFId = "bad.pdf"; i.DocumentErrorTypeId = (int)ReasonTypes.DimensionViolation; });
            var busy = AddPostItem(user, PostStatusTypes.InProcess, i => { inBatch(i); i.PDFId = "busy.pdf"; });
            // Only the errored item's PDF is in the main bucket.
            Put("AmazonBucketName", "bad.pdf", new byte[] { 1 });
            var manager = new DocumentSubmissionManager();

            // With false, items without an error go to the post tray.
            manager.MoveItems(manager.GetById(submission.Id), false, Setting("AmazonBucketName"), Setting("AmazonBucketNameError"));

            var statuses = Db.PostItems.AsNoTracking().ToDictionary(i => i.Id, i => (PostStatusTypes)i.StatusId);
            Assert.Equal(PostStatusTypes.PostTray, statuses[good.Id]);
            // The item with a document error type goes to the error room, and its PDF moves from
            // the main bucket to the error bucket.
            Assert.Equal(PostStatusTypes.ErrorRoom, statuses[bad.Id]);
            // Items still in process are left alone.
            Assert.Equal(PostStatusTypes.InProcess, statuses[busy.Id]);
            Assert.Equal(new[] { "bad.pdf" }, Keys("AmazonBucketNameError"));
            Assert.Empty(Keys("AmazonBucketName"));
        }

        [Fact]
        public void BypassingTheTrayChargesTheItemsTheBalanceCoversAndLeavesTheRestInTheTray()
        {
            var user = Poster();
            var batch = Batch(user);
            var submission = Submission(user, PostTypes.Split, DocumentSubmissionStatusTypes.Processed, batch);
            // The organisation's whole balance is 2.00.
            Save(new BalanceHistory { OrganizationId = user.OrganizationId, TransactionTypeId = (int)TransactionTypes.TopUp, TransactionAmount = 2, TransactionDate = DateTime.UtcNow });
            var covered = AddPostItem(user, PostStatusTypes.ProcessComplete, i => { i.PostBatch = null; i.PostBatchId = batch.Id; i.PDFId = "a.pdf"; i.AmountWithVAT = 1.2m; });
            var uncovered = AddPostItem(user, PostStatusTypes.ProcessComplete, i => { i.PostBatch = null; i.PostBatchId = batch.Id; i.PDFId = "b.pdf"; i.AmountWithVAT = 1.5m; });
            var manager = new DocumentSubmissionManager();

            // With true, items skip the tray as long as the balance covers them.
            manager.MoveItems(manager.GetById(submission.Id), true, Setting("AmazonBucketName"), Setting("AmazonBucketNameError"));

            var items = Db.PostItems.AsNoTracking().ToDictionary(i => i.Id);
            // The outcome shows the 1.20 item charged first: 2.00 − 1.20 leaves 0.80, below the
            // second item's 1.50, so that item stays in the tray.
            Assert.Equal(((int)PostStatusTypes.PostRoom, (int)PostStatusTypes.PostTray), (items[covered.Id].StatusId, items[uncovered.Id].StatusId));
            // The uncovered item records the insufficient-funds reason.
            Assert.Equal(ReasonTypes.InsufficientFunds.GetDescription(), items[uncovered.Id].Error);
            // The deduction equals the covered item's amount with VAT.
            Assert.Equal(1.2m, Db.BalanceHistories.AsNoTracking().Single(h => h.TransactionTypeId == (int)TransactionTypes.Deduction && h.PostItemId == covered.Id).TransactionAmount);
            // One notification is raised for the shortfall.
            Assert.Equal("Insufficient funds", Db.Notifications.AsNoTracking().Single().Title);
        }

        [Fact]
        public void RestartRequeuesStuckPreflightsAndSendsItemsWithoutAPdfToTheErrorRoom()
        {
            var user = Poster();
            var stuck = Submission(user, PostTypes.Regular, DocumentSubmissionStatusTypes.PreFlightProcessingItems);
            // This submission keeps its current dates; the other two are backdated below.
            var fresh = Submission(user, PostTypes.Regular, DocumentSubmissionStatusTypes.PreFlightProcessingItems);
            var starting = Submission(user, PostTypes.Regular, DocumentSubmissionStatusTypes.Initializing);
            var batch = Batch(user);
            var owner = Submission(user, PostTypes.Regular, DocumentSubmissionStatusTypes.Processed, batch);
            // A tray item with no PDF id, on the processed submission's batch.
            var empty = AddPostItem(user, PostStatusTypes.PostTray, i => { i.PostBatch = null; i.PostBatchId = batch.Id; });
            // Backdates the updated and created dates by ten minutes and sets an item count of 4,
            // for two of the submissions.
            Db.Database.ExecuteSqlCommand("UPDATE DocumentSubmissions SET UpdatedDate = @p0, CreatedDate = @p0, TotalItemsCount = 4 WHERE Id IN (@p1, @p2)", DateTime.UtcNow.AddMinutes(-10), stuck.Id, starting.Id);

            new DocumentSubmissionManager().RestartDocumentSubmissions();

            var statuses = Db.DocumentSubmissions.AsNoTracking().ToDictionary(s => s.Id);
            // The backdated preflight is requeued and its item count cleared, while the fresh one
            // is left as it was.
            Assert.Equal((int)DocumentSubmissionStatusTypes.PreFlightProcessQueued, statuses[stuck.Id].StatusId);
            Assert.Null(statuses[stuck.Id].TotalItemsCount);
            Assert.Equal((int)DocumentSubmissionStatusTypes.PreFlightProcessingItems, statuses[fresh.Id].StatusId);
            // The backdated initializing submission moves on to processing its items.
            Assert.Equal((int)DocumentSubmissionStatusTypes.ProcessingItems, statuses[starting.Id].StatusId);
            // The processed submission that owns the item without a PDF is requeued as well, and
            // that item goes to the error room.
            Assert.Equal((int)DocumentSubmissionStatusTypes.PreFlightProcessQueued, statuses[owner.Id].StatusId);
            Assert.Equal((int)PostStatusTypes.ErrorRoom, Db.PostItems.AsNoTracking().Single(i => i.Id == empty.Id).StatusId);
        }
    }
}
