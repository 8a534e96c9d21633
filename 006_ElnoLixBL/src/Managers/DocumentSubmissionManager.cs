/*
 * Manages document submissions through the Entity Framework context inherited from BaseManager: it
 * creates them with their post batch link and attachments, updates status and counters, cancels
 * them, and queries their post items, errors, attachments and collected data. Post items belong to
 * a submission only through PostBatch.DocumentSubmissionId, so most item queries join PostItems to
 * PostBatches on that key. Update leaves a submission alone once its stored status is Cancelling.
 * Cancel writes that status through Update, then stops the Step Functions execution and rejects
 * items on a background task. RestartDocumentSubmissions resets submissions stuck in preflight or
 * initializing and sends items without a PDF to the error room. Moves between rooms go to
 * StatusManager, file moves to S3StorageManager and rejections to PostManager.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Amazon.StepFunctions.Model;
using Newtonsoft.Json;
using ElnoLix.BL.Factories;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.BL.Mapper;
using ElnoLix.BL.Model;
using ElnoLix.CommonModels.Models;
using ElnoLix.DL;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;

using ElnoLix.Utilities.Helper;

namespace ElnoLix.BL.Managers
{
    /// <summary>
    /// Provides methods for working with document submissions in elnolix system
    /// </summary>
    public class DocumentSubmissionManager : BaseManager, IDocumentSubmissionManager
    {
        private readonly NLogLogger logger;
        /// <summary>
        /// Used by Cancel to reject items and by the paginated listing to fetch all of a user's
        /// items.
        /// </summary>
        private readonly PostManager postManager;
        /// <summary>
        /// Used by MoveItems to change item rooms for the posting user's organization.
        /// </summary>
        private readonly StatusManager statusManager;
        /// <summary>
        /// Used by MoveItems to move PDFs of error-room items between buckets.
        /// </summary>
        private readonly S3StorageManager s3StorageManager;
        /// <summary>
        /// Used only by Cancel, to stop a running state machine execution by its ARN.
        /// </summary>
        private readonly Amazon.StepFunctions.AmazonStepFunctionsClient amazonStepFunctionsClient;

        /// <summary>
        /// Each instance creates its own collaborator instances and Step Functions client instead
        /// of receiving them.
        /// </summary>
        public DocumentSubmissionManager()
        {
            this.logger = new NLogLogger("document_submission_log");
            this.postManager = new PostManager();
            this.statusManager = new StatusManager();
            this.s3StorageManager = new S3StorageManager();
            this.amazonStepFunctionsClient = AmazonStepFunctionClientFactory.CreateAmazonStepFunctionClient();
        }

        /// <summary>
        /// Gets the document submission by id.
        /// </summary>
        /// <param name="documentSubmissionId">The document submission Id.</param>
        /// <returns></returns>
        public DocumentSubmissionModel GetById(int documentSubmissionId)
        {
            // Find checks the context's tracked entities before querying, so it can return a copy
            // loaded earlier in this context's lifetime. It returns null when no row has this key.
            DocumentSubmission submission = this.DbContext.DocumentSubmissions.Find(documentSubmissionId);

            if ( submission == null )
            {
                return null;
            }

            // Reload overwrites the tracked entity with the current database row. The mapped model
            // then reflects status or counter changes written elsewhere since the entity was first
            // loaded.
            this.DbContext.Entry(submission).Reload();

            return this.Mapper.GetMappedObject<DocumentSubmission, DocumentSubmissionModel> ( submission );
        }

        /// <summary>
        /// Creates the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="postBatchId">The post batch identifier.</param>
        /// <param name="attachments">The attachments.</param>
        /// <param name="documentSubmissionStatus">The document submission status type.</param>
        /// <returns></returns>
        public DocumentSubmissionModel Create(DocumentSubmissionModel model, int postBatchId, IEnumerable<string> attachments, DocumentSubmissionStatusTypes documentSubmissionStatus = DocumentSubmissionStatusTypes.ProcessingItems )
        {
            // All writes below share one transaction. If any SaveChanges or Guid.Parse throws
            // before Commit, disposing the uncommitted transaction rolls back the submission, the
            // post batch link and the attachments together.
            using ( DbContextTransaction transaction = this.DbContext.Database.BeginTransaction( ) )
            {
                // PostedByUserProfile must be non-null and BatchIdFromClient must be a valid GUID
                // string, or building the entity throws. PostBox is optional and maps to a null
                // PostBoxId.
                DocumentSubmission documentSubmission = new DocumentSubmission
                                         {
                                             TypeId = model.TypeId,
                                             DocumentName = model.DocumentName,
                                             PostedByUserProfileId = model.PostedByUserProfile.Id,
                                             PostBoxId = model.PostBox == null ? (Guid?)null : Guid.Parse( model.PostBox.Id ),
                                             StatusId = ( int ) documentSubmissionStatus,
                                             BatchIdFromClient = Guid.Parse( model.BatchIdFromClient ),
                                             ProcessedItemsCount = 0,
                                             OnBehalfRequestedByUserProfileId = model.OnBehalfRequestedByUserProfileId,
                                             OriginalFileSize = model.OriginalFileSize
                                         };

                // For the two preflight statuses the submission starts with its preflight fields
                // already set: the size is copied from OriginalFileSize and the file name comes
                // from the model. Other statuses leave both unset.
                if(documentSubmissionStatus == DocumentSubmissionStatusTypes.PreFlightProcessQueued || documentSubmissionStatus == DocumentSubmissionStatusTypes.PreflightedInfo )
                {
                    documentSubmission.PreflightedFileSize = documentSubmission.OriginalFileSize;
                    documentSubmission.PreflightedFileName = model.PreflightedFileName;
                }

                this.DbContext.DocumentSubmissions.Add ( documentSubmission );
                // Saved before the post batch and attachments so that the database-generated Id is
                // available for their foreign keys.
                this.DbContext.SaveChanges( );

                // A missing post batch is not an error; the submission is still created, just not
                // linked to any batch.
                PostBatch postBatch = this.DbContext.PostBatches.Find (postBatchId);

                if ( postBatch != null )
                {
                    postBatch.DocumentSubmissionId = documentSubmission.Id;
                    this.DbContext.Entry( postBatch ).State = EntityState.Modified;
                    this.DbContext.SaveChanges( );
                }

                // Attachments are numbered in enumeration order starting at 0, so three file names
                // get OrderNumber 0, 1 and 2. A null list adds nothing; an empty list adds nothing
                // but still calls SaveChanges.
                if( attachments != null )
                {
                    int i = 0;
                    foreach( string attachment in attachments )
                    {
                        DocumentSubmissionAttachment documentSubmissionAttachment = new DocumentSubmissionAttachment
                                                                                    {
                                                                                        DocumentSubmissionId = documentSubmission.Id,
                                                                                        FileName = attachment,
                                                                                        OrderNumber = i,
                                                                                        CreatedDate = DateTime.UtcNow,
                                                                                        OriginalFileSize = attachment.Length / 1024f / 1024f
                                                                                    };

                        this.DbContext.DocumentSubmissionAttachments.Add( documentSubmissionAttachment );
                        i++;
                    }

                    // One save for all attachments, after the loop.
                    this.DbContext.SaveChanges( );
                }

                transaction.Commit( );

                // Mapped from the saved entity, so the returned model carries the generated Id.
                return this.Mapper.GetMappedObject<DocumentSubmission, DocumentSubmissionModel>( documentSubmission );
            }



        }

        /// <summary>
        /// Created a document submission from document submission model.
        /// </summary>
        /// <param name="model">The document submission model object.</param>
        /// <returns></returns>
        public DocumentSubmission CreateDocumentSubmission(DocumentSubmissionModel model)
        {
            // Unlike Create, this writes one row without a transaction, post batch link or
            // attachments, and always starts in ProcessingItems. TotalItemsCount is 1 for Regular
            // posts and null otherwise, so a Merge submission starts with null.
            var documentSubmission = new DocumentSubmission
            {
                TypeId = model.TypeId,
                DocumentName = model.DocumentName,
                PostedByUserProfileId = model.PostedByUserProfile.Id,
                PostBoxId = model.PostBox == null ? (Guid?)null : Guid.Parse(model.PostBox.Id),
                StatusId = (int)DocumentSubmissionStatusTypes.ProcessingItems,
                BatchIdFromClient = Guid.Parse(model.BatchIdFromClient),
                ProcessedItemsCount = 0,
                TotalItemsCount = model.TypeId == (int)PostTypes.Regular ? 1 : (int?)null
            };

            DbContext.DocumentSubmissions.Add(documentSubmission);
            DbContext.SaveChanges();

            // Returns the tracked entity itself, with its Id filled in by SaveChanges, rather than
            // a mapped model.
            return documentSubmission;
        }

        /// <summary>
        /// Builds a Regular submission and a matching post batch from an existing DataItem, copying
        /// the document name, post box and print settings, inside one transaction.
        /// </summary>
        public DocumentSubmission CreateDocumentSubmissionByDataItem(DataItem dataItem)
        {
            // The same new GUID is written as BatchIdFromClient on both the submission and the
            // post batch, so the two rows carry one client batch id.
            var batch_id_from_client = Guid.NewGuid();

            using (var transaction = this.DbContext.Database.BeginTransaction())
            {
                // CreatedFromDataItem and DataItemId record the source item. Counters start at
                // zero and TotalItemsCount is left unset.
                var submission = new DocumentSubmission
                {
                    TypeId = (int)PostTypes.Regular,
                    DocumentName = dataItem.DocumentSubmission.DocumentName,
                    PostBoxId = dataItem.DocumentSubmission.PostBoxId,
                    StatusId = (int)DocumentSubmissionStatusTypes.ProcessingItems,
                    BatchIdFromClient = batch_id_from_client,
                    ProcessedItemsCount = 0,
                    PostedByUserProfileId = dataItem.PostedByUserProfileId,
                    CreatedFromDataItem = true,
                    DataItemId = dataItem.Id
                };

                // Saves the submission at once so that submission.Id is assigned before the post
                // batch below references it. This save runs inside the open transaction.
                CreateAnonymusDocumentSubmission(submission);

                // The new batch is never split: the keyword is empty, the split page count is 0
                // and both split flags are false. OriginalFileId points at the data item's PDF.
                var post_batch = new PostBatch
                {
                    DocumentSubmissionId = submission.Id,
                    BatchIdFromClient = batch_id_from_client,
                    DocumentTypeId = dataItem.PostBatch.DocumentTypeId,
                    HasDRE = dataItem.PostBatch.HasDRE,
                    Height = dataItem.PostBatch.Height,
                    IsColour = dataItem.PostBatch.IsColour,
                    IsDuplex = dataItem.PostBatch.IsDuplex,
                    IsEasyMailer = dataItem.PostBatch.IsEasyMailer,
                    IsFirstClass = dataItem.PostBatch.IsFirstClass,
                    IsMono = dataItem.PostBatch.IsMono,
                    IsSecondClass = dataItem.PostBatch.IsSecondClass,
                    IsSimplex = dataItem.PostBatch.IsSimplex,
                    IsSplittedByKeyword = false,
                    IsSplittedByPage = false,
                    Keyword = String.Empty,
                    OriginalFileId = dataItem.PDFId,
                    PostedByUserProfileId = dataItem.PostBatch.PostedByUserProfileId,
                    SplitPageCount = 0,
                    SubmittedDate = dataItem.PostBatch.SubmittedDate,
                    UniquenessHash = dataItem.PostBatch.UniquenessHash,
                    UploadMethod = dataItem.PostBatch.UploadMethod,
                    Width = dataItem.PostBatch.Width,
                    X = dataItem.PostBatch.X,
                    Y = dataItem.PostBatch.Y
                };

                this.DbContext.PostBatches.Add(post_batch);

                DbContext.SaveChanges();

                // If anything above throws, the transaction is disposed without Commit and both
                // rows are rolled back.
                transaction.Commit();

                return submission;
            }
        }

        /// <summary>
        /// Adds and saves the given entity as it is, with no defaults or validation, and returns
        /// the same instance with its generated Id.
        /// </summary>
        public DocumentSubmission CreateAnonymusDocumentSubmission(DocumentSubmission documentSubmission)
        {
            this.DbContext.DocumentSubmissions.Add(documentSubmission);
            this.DbContext.SaveChanges();

            return documentSubmission;
        }

        /// <summary>
        /// Cancels the specified document submission identifier.
        /// </summary>
        /// <param name="documentSubmissionId">The document submission identifier.</param>
        /// <param name="currentUserId">The current user identifier.</param>
        /// <param name="abandoned">if set to <c>true</c> [abandoned].</param>
        public void Cancel( int documentSubmissionId, Guid currentUserId, bool abandoned = false )
        {
            // Failures in the synchronous part (lookup, status write, stopping the execution) are
            // logged and swallowed, so Cancel never throws them to the caller.
            try
            {
                // GetById reloads the row, so the status and ExecutionArn read here are current.
                DocumentSubmissionModel documentSubmission = this.GetById( documentSubmissionId );

                if ( documentSubmission == null )
                {
                    this.logger.LogError ( $"Could not cancel documment submission with Id {documentSubmissionId}. Not found" );
                    return;
                }

                // Saved through Update unless the stored status is already Cancelling. After that,
                // Update ignores every later call for this submission, so progress updates cannot
                // replace Cancelling.
                documentSubmission.StatusId = ( int ) DocumentSubmissionStatusTypes.Cancelling;
                this.Update( documentSubmission );

                // An execution is stopped only when the submission has an ARN recorded.
                // Submissions without one go straight to rejecting items.
                if ( !string.IsNullOrWhiteSpace ( documentSubmission.ExecutionArn ) )
                {
                    StopExecutionRequest request = new StopExecutionRequest
                                                   {
                                                       ExecutionArn = documentSubmission.ExecutionArn,
                                                       Cause = "Document submission cancelled."
                                                   };

                    this.amazonStepFunctionsClient.StopExecution( request );   
                }

                // Item rejection runs on a thread-pool task that Cancel does not await, so Cancel
                // returns before any item is rejected. Exceptions inside the task are logged by
                // its own catch, not by the outer one.
                Task.Run( ( ) =>
                          {
                              try
                              {
                                  // Three passes, each re-reading the item list, so items added
                                  // between passes are also rejected.
                                  int attemts = 3;

                                  while ( attemts > 0 )
                                  {
                                      // Ids are passed to RejectItems as Base64-encoded strings.
                                      // Only items with a PDFId are included, because
                                      // GetItemsByDocumentSubmissionId filters the rest out.
                                      List<string> postItemIds = this.GetItemsByDocumentSubmissionId( documentSubmissionId ).ToList( ).Select( x => x.Id.ToString( ).Base64Encode( ) ).ToList( );

                                      foreach ( string postItemId in postItemIds )
                                      {
                                          this.postManager.RejectItems( postItemId, currentUserId, abandoned: abandoned );
                                      }

                                      // Waits twice the recorded time per item, but at least 10
                                      // seconds. 3000 ms per item gives max(6000, 10000) = 10000
                                      // ms, and 8000 ms gives 16000 ms. The time comes from the
                                      // model read at the start, and the wait also follows the
                                      // last pass, so the task runs at least 30 seconds.
                                      int sleepTime = ( int ) Math.Max( 2 * documentSubmission.SingleItemTimeInMilliseconds, TimeSpan.FromSeconds( 10 ).TotalMilliseconds );

                                      Thread.Sleep( sleepTime );

                                      attemts--;
                                  }
                              }
                              catch ( Exception exception )
                              {
                                  this.logger.LogError( $"Error while updating the status of the items when canceling document submission with Id {documentSubmissionId}.", exception );
                              }
                          } );
            }
            catch ( Exception exception )
            {
                this.logger.LogError( $"Error while canceling document submission with Id {documentSubmissionId}.", exception );
            }
        }

        /// <summary>
        /// Updates the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        public void Update( DocumentSubmissionModel model )
        {
            // A null model or a missing row does nothing.
            if ( model == null )
            {
                return;
            }

            DocumentSubmission submission = this.DbContext.DocumentSubmissions.Find( model.Id );

            if ( submission == null )
            {
                return;
            }

            // Reload makes the Cancelling check below see the database value rather than a stale
            // tracked copy.
            this.DbContext.Entry( submission ).Reload( );

            // Once a submission is Cancelling, no field from the model is written, not even a new
            // status. Only code that changes the entity directly, such as
            // RestartDocumentSubmissions, can move it on.
            if ( submission.StatusId == ( int ) DocumentSubmissionStatusTypes.Cancelling )
            {
                return;
            }

            // Every field below is overwritten from the model, nulls included, so a model with
            // unset fields clears those columns. Reading the model with GetById first and changing
            // only what is needed keeps the other values.
            submission.TypeId = model.TypeId;
            submission.StatusId = model.StatusId;
            submission.ProcessedItemsCount = model.ProcessedItemsCount;
            submission.ErrorsCount = model.ErrorsCount;
            submission.TotalItemsCount = model.TotalItemsCount;
            // A blank or missing post box id clears PostBoxId instead of throwing.
            submission.PostBoxId = string.IsNullOrWhiteSpace ( model.PostBox?.Id ) ? (Guid?)null : Guid.Parse ( model.PostBox.Id );
            // Unlike PostBox, PostedByUserProfile and BatchIdFromClient are required. A null
            // profile or a non-GUID batch id throws before anything is saved.
            submission.PostedByUserProfileId = model.PostedByUserProfile.Id;
            submission.BatchIdFromClient = Guid.Parse( model.BatchIdFromClient );
            submission.SingleItemTimeInMilliseconds = model.SingleItemTimeInMilliseconds;
            submission.PreflightedFileName = model.PreflightedFileName;
            submission.PreflightedFileSize = model.PreflightedFileSize;
            submission.ExecutionArn = model.ExecutionArn;

            submission.UpdatedDate = DateTime.UtcNow;
            this.DbContext.Entry( submission ).State = EntityState.Modified;
            this.DbContext.SaveChanges( );
        }

        /// <summary>
        /// Updates the document submission attachment.
        /// </summary>
        /// <param name="documentSubmissionAttachment">The document submission attachment.</param>
        public void UpdateDocumentSubmissionAttachment( DocumentSubmissionAttachment documentSubmissionAttachment )
        {
            // Setting the state to Modified writes every column whether or not it changed, and
            // attaches the entity first if it is detached.
            documentSubmissionAttachment.UpdatedDate = DateTime.UtcNow;
            this.DbContext.Entry( documentSubmissionAttachment ).State = EntityState.Modified;
            this.DbContext.SaveChanges( );
        }

        /// <summary>
        /// Updates the document submissions status.
        /// </summary>
        /// <param name="documentSubmissions">The document submissions.</param>
        /// <param name="statusType">The status type.</param>
        public void UpdateDocumentSubmissionsStatus( IEnumerable<DocumentSubmission> documentSubmissions, DocumentSubmissionStatusTypes statusType )
        {
            // Null or empty input does nothing.
            if ( documentSubmissions != null && documentSubmissions.Any( ) )
            {
                // Every submission in the set gets the same UpdatedDate.
                var now = DateTime.UtcNow;

                foreach ( var documentSubmission in documentSubmissions )
                {
                    documentSubmission.StatusId = (int)statusType;
                    documentSubmission.UpdatedDate = now;
                }

                // Changes are written with BulkUpdate instead of SaveChanges.
                this.DbContext.BulkUpdate( documentSubmissions );
            }
        }

        /// <summary>
        /// Gets the attachments by document submission identifier.
        /// </summary>
        /// <param name="documentSubmissionId">The document submission identifier.</param>
        /// <returns></returns>
        public IQueryable<DocumentSubmissionAttachmentModel> GetAttachmentsByDocumentSubmissionId( int documentSubmissionId )
        {
            // A deferred query; nothing runs until the caller enumerates it.
            return this.DbContext.DocumentSubmissionAttachments.Where( x => x.DocumentSubmissionId == documentSubmissionId ).To<DocumentSubmissionAttachmentModel>( );
        }

        /// <summary>
        /// Gets the processed items by document submission identifier.
        /// </summary>
        /// <param name="documentSubmissionId">The document submission identifier.</param>
        /// <param name="maxItemsCount"></param>
        /// <returns></returns>
        public IQueryable<PostItemModel> GetProcessedItemsByDocumenetSubmissionId( int documentSubmissionId, int? maxItemsCount = null )
        {
            // First get the Processed Items.
            // Then get the model from the already obtained items.
            // The reason for the decision is that the GetItemsByDocumentSubmissionId method can not be use in this case 
            // and query directly to the database
            IQueryable<PostItem> items =
                this.DbContext.PostItems.AsNoTracking( )
                    .Join( this.DbContext.PostBatches,
                           post => post.PostBatchId,
                           postBatch => postBatch.Id,
                           ( post, postBatch ) => new { post, postBatch } )
                    .Where( h => h.postBatch.DocumentSubmissionId == documentSubmissionId
                                 && h.post.DocumentErrorTypeId == null
                                 && h.post.PDFId != null )
                    .Select( h => h.post );

            // Processed here means no error type and a PDFId set. A null maxItemsCount means no
            // limit; a value caps the count, and 0 returns an empty result.
            IQueryable<PostItem> itemsWithMaxCount = maxItemsCount == null ? items : items.Take( maxItemsCount.Value );

            return itemsWithMaxCount.To<PostItemModel>( );
        }

        /// <summary>
        /// Gets the processed items by document submission identifier.
        /// </summary>
        /// <param name="documentSubmissionId">The document submission identifier.</param>
        /// <param name="maxItemsCount"></param>
        /// <returns></returns>
        public IQueryable<PostItemModel> GetProcessedDataItemsByDocumenetSubmissionId ( int documentSubmissionId, int? maxItemsCount = null )
        {
            // First get the Processed Items.
            // Then get the model from the already obtained items.
            // The reason for the decision is that the GetItemsByDocumentSubmissionId method can not be use in this case 
            // and query directly to the database
            IQueryable<DataItem> items =
                this.DbContext.DataItems.AsNoTracking ( )
                    .Join ( this.DbContext.PostBatches,
                           post => post.PostBatchId,
                           postBatch => postBatch.Id,
                           ( post, postBatch ) => new { post, postBatch } )
                    .Where ( h => h.postBatch.DocumentSubmissionId == documentSubmissionId )
                    .Select ( h => h.post );

            // Unlike the post item version, no error or PDF filter applies: every data item whose
            // batch belongs to the submission is included, and each DataItem is mapped to
            // PostItemModel.
            IQueryable<DataItem> itemsWithMaxCount = maxItemsCount == null ? items : items.Take ( maxItemsCount.Value );

            return itemsWithMaxCount.To<PostItemModel> ( );
        }

        /// <summary>
        /// Gets the items by document submission identifier.
        /// </summary>
        /// <param name="documentSubmissionId">The document submission identifier.</param>
        /// <returns></returns>
        public IQueryable<PostItem> GetItemsByDocumentSubmissionId( int documentSubmissionId )
        {
            // Items reach a submission only through their post batch, hence the join, and items
            // without a PDFId are left out. AsNoTracking means edits to the returned entities are
            // not saved by this context's SaveChanges.
            var items = DbContext.PostItems.AsNoTracking()
                .Join( DbContext.PostBatches,
                       post => post.PostBatchId,
                       postBatch => postBatch.Id,
                       ( post, postBatch ) => new { post, postBatch } )
                .Where( h => h.postBatch.DocumentSubmissionId == documentSubmissionId && h.post.PDFId != null )
                .Select( h => h.post );

            return items;
        }

        /// <summary>
        /// Gets the post items by document submission paginated.
        /// </summary>
        /// <param name="documentSubmissionId">The document submission identifier.</param>
        /// <param name="userProfile">The user profile.</param>
        /// <param name="page">The page.</param>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="isAcsending">if set to <c>true</c> [is acsending].</param>
        /// <param name="filters">The filters.</param>
        /// <returns></returns>
        public Paginator<PostItem> GetPostItemsByDocumentSubmissionPaginated(int? documentSubmissionId, UserProfile userProfile,
            int page, int numberOfItems, string orderBy, bool isAcsending, Dictionary<string, object> filters = null)
        {
            // A null submission id switches to all post items PostManager returns for the user
            // instead of one submission's items.
            IQueryable<PostItem> items = documentSubmissionId == null
                ? this.postManager.GetAllPostItemsByUser(userProfile, false)
                : this.GetItemsByDocumentSubmissionId(documentSubmissionId.Value);

            // Sorting, paging and filtering are left to Paginator; the flag maps true to ascending
            // and false to descending.
            return new Paginator<PostItem>(
                DbContext,
                page,
                numberOfItems,
                orderBy,
                isAcsending ? OrderDirection.Ascending : OrderDirection.Descending,
                filters,
                null,
                items
            );
        }

        /// <summary>
        /// Moves the items to post tray if they are not errors or to error room eventually.
        /// </summary>
        /// <param name="documentSubmission">The document submission.</param>
        /// <param name="bypassPostTray">if set to <c>true</c> [bypass post tray].</param>
        /// <param name="amazonBucketName">Name of the amazon bucket.</param>
        /// <param name="amazonBucketNameError">Name of the amazon bucket error.</param>
        public void MoveItems(DocumentSubmissionModel documentSubmission, bool bypassPostTray, string amazonBucketName, string amazonBucketNameError )
        {
            this.logger.LogInfo( $"Moving items to post tray. DocumentSubmissionId: {documentSubmission.Id}. BypassPostTray: {bypassPostTray}" );

            // Reloads the submission by Id rather than trusting the passed model; an unknown Id
            // makes the method do nothing.
            DocumentSubmissionModel submission = this.GetById(documentSubmission.Id);

            if (submission != null)
            {
                // These stay as queries, so postBatchIds becomes a subquery inside postItems.
                // Items still InProcess are excluded from both moves.
                IQueryable<int> postBatchIds = this.DbContext.PostBatches.Where( x => x.DocumentSubmissionId == submission.Id ).Select( x => x.Id );
                IQueryable<PostItem> postItems = this.DbContext.PostItems.Where( x => postBatchIds.Contains( x.PostBatchId ) ).Where( x => x.StatusId != ( int ) PostStatusTypes.InProcess );

                // Move Error to Error Rooms
                IQueryable<PostItem> postItemsToErrorRoom = postItems.Where( item => item.DocumentErrorTypeId != null && ( item.StatusId == ( int ) PostStatusTypes.ProcessComplete || item.StatusId == ( int ) PostStatusTypes.ErrorRoom ) );
                // Error items are those with an error type whose status is ProcessComplete or
                // already ErrorRoom. All of them are moved to ErrorRoom for the posting user's
                // organization.
                this.statusManager.MoveItems( postItemsToErrorRoom, PostStatusTypes.ErrorRoom, submission.PostedByUserProfile.OrganizationId );

                // This deferred query runs only here, after the move above, so it reads the items'
                // status as stored at that point. Items whose PDFId is "--" are skipped.
                foreach ( PostItem item in postItemsToErrorRoom.Where( x => x.StatusId == ( int ) PostStatusTypes.ErrorRoom && x.PDFId != "--" ) )
                {
                    // Each PDF id is handed to S3StorageManager.MoveFile with the main bucket and
                    // the error bucket names.
                    this.s3StorageManager.MoveFile( item?.PDFId, amazonBucketName, amazonBucketNameError );
                }

                // Move non error items
                IQueryable<PostItem> postItemswithoutErrors = postItems.Where( item => item.DocumentErrorTypeId == null && item.StatusId == ( int ) PostStatusTypes.ProcessComplete );

                // Non-error items have no error type and status ProcessComplete. With
                // bypassPostTray, only the items returned by StatusManager.MoveToPostRoom go on to
                // PostTray, and only if it returns any. Otherwise all non-error items go to
                // PostTray.
                if ( bypassPostTray )
                {
                    var postItemBypassPostTray = this.statusManager.MoveToPostRoom( submission.PostedByUserProfile.OrganizationId, postItemswithoutErrors );

                    if ( postItemBypassPostTray.Any( ) )
                    {
                        this.statusManager.MoveItems( postItemBypassPostTray, PostStatusTypes.PostTray, submission.PostedByUserProfile.OrganizationId );
                    }
                }
                else
                {
                    this.statusManager.MoveItems( postItemswithoutErrors, PostStatusTypes.PostTray, submission.PostedByUserProfile.OrganizationId );
                }
            }
        }

        /// <summary>
        /// Saves the collected data.
        /// </summary>
        /// <param name="documentSubmission">The document submission.</param>
        /// <param name="collectedData">The collected data.</param>
        public void SaveCollectedData( DocumentSubmissionModel documentSubmission, Dictionary<string, string> collectedData )
        {
            // Null data does nothing, unlike the id-based overload, which logs it.
            if( collectedData == null )
            {
                return;
            }

            DocumentSubmission submission = this.DbContext.DocumentSubmissions.FirstOrDefault(x => x.Id == documentSubmission.Id);

            if( submission == null )
            {
                return;
            }

            foreach ( var item in collectedData )
            {
                // Each key carries the field id, Base64-encoded, as its last '-'-separated
                // segment. A key without '-' uses the whole key.
                string fieldIdEncoded = item.Key.Split( '-' ).LastOrDefault( );

                if ( fieldIdEncoded == null )
                {
                    continue;
                }

                // A segment that does not decode to an integer makes int.Parse throw. Nothing is
                // saved until after the loop, so then no values are stored.
                int fieldId = int.Parse( StringHelper.Base64Decode ( fieldIdEncoded ) );

                // Any existing field is accepted, because this overload does not check the
                // organization's template. It queries the database once per key.
                DataCollectionField dataCollectionField = this.DbContext.DataCollectionFields.FirstOrDefault( x => x.Id == fieldId );

                if ( dataCollectionField == null )
                {
                    continue;
                }

                // Predefined-list values are Base64-encoded ids of the chosen option; every other
                // field type stores the raw string.
                if ( dataCollectionField.TypeId == (int) DataCollectionFieldTypes.PreDefinedList )
                {
                    this.DbContext.DataCollectionFieldValues.Add ( new DataCollectionFieldValue
                                                                   {
                                                                       DocumentSubmissionId = submission.Id,
                                                                       DataCollectionFieldId = dataCollectionField.Id,
                                                                       DataCollectionFieldPredefinedValueId = int.Parse( StringHelper.Base64Decode( item.Value ) )
                                                                   } );
                }
                else
                {
                    this.DbContext.DataCollectionFieldValues.Add ( new DataCollectionFieldValue
                                                                   {
                                                                       DocumentSubmissionId = submission.Id,
                                                                       DataCollectionFieldId = dataCollectionField.Id,
                                                                       Value = item.Value
                                                                   } );
                }
            }

            // One save for all values, after the loop.
            this.DbContext.SaveChanges( );
        }

        /// <summary>
        /// Saves the collected data.
        /// </summary>
        /// <param name="documentSubmissionId">The document submission's Id.</param>
        /// <param name="collectedData">The collected data.</param>
        public void SaveCollectedData( int documentSubmissionId, Dictionary<string, string> collectedData )
        {
            if( collectedData == null )
            {
                this.logger.LogError( $"Could not save collected data for document submission with Id {documentSubmissionId}. Reason: No collected data provided." );
                return;
            }

            DocumentSubmission submission = this.DbContext.DocumentSubmissions.FirstOrDefault(x => x.Id == documentSubmissionId);

            if( submission == null )
            {
                this.logger.LogError( $"Could not save collected data for document submission with Id {documentSubmissionId}. Reason: Submission Not Found." );
                return;
            }

            List<DataCollectionField> organizationCollectionFields = new List<DataCollectionField>();

            try
            {
                // Loads the fields of the first template for the posting user's organization. When
                // no template matches, FirstOrDefault returns null and the dereference throws. The
                // catch turns that into a logged early return, so no values are saved.
                organizationCollectionFields = this.DbContext.DataCollectionTemplates.FirstOrDefault( x => x.OrganizationId == submission.PostedByUserProfile.OrganizationId ).DataCollectionFields.ToList( );
            }
            catch ( Exception )
            {
                this.logger.LogError( $"Organization does not have permissions for collected data." );
                return;
            }

            foreach ( var item in collectedData )
            {
                // Keys here are plain decimal field ids, not Base64 as in the other overload. A
                // non-numeric key throws out of the method before anything is saved.
                int fieldId = int.Parse( item.Key );

                // Looked up among the loaded template fields, so only fields of the organization's
                // template are accepted.
                DataCollectionField dataCollectionField = organizationCollectionFields.FirstOrDefault( x => x.Id == fieldId );

                if ( dataCollectionField == null )
                {
                    this.logger.LogError( $"Could not save collected data for document submission with Id {documentSubmissionId}. Reason: Field with Id - {fieldId} is not part of organization's Data Collection template." );
                    continue;
                }

                // Only Text, Number and PreDefinedList are handled; a field of any other type is
                // skipped without logging.
                switch ( dataCollectionField.TypeId )
                {
                    case ( int ) DataCollectionFieldTypes.Text:
                    case ( int ) DataCollectionFieldTypes.Number:
                    {
                        this.DbContext.DataCollectionFieldValues.Add( new DataCollectionFieldValue
                                                                      {
                                                                          DocumentSubmissionId = submission.Id,
                                                                          DataCollectionFieldId = dataCollectionField.Id,
                                                                          Value = item.Value
                                                                      } );

                        break;
                    }

                    // The value is the predefined option's id as a plain integer string.
                    case ( int ) DataCollectionFieldTypes.PreDefinedList:
                    {
                        this.DbContext.DataCollectionFieldValues.Add( new DataCollectionFieldValue
                                                                      {
                                                                          DocumentSubmissionId = submission.Id,
                                                                          DataCollectionFieldId = dataCollectionField.Id,
                                                                          DataCollectionFieldPredefinedValueId = int.Parse( item.Value )
                                                                      } );

                        break;
                    }
                }

            }

            this.DbContext.SaveChanges( );
        }

        /// <summary>
        /// Checks if document submission has items in post room.
        /// </summary>
        /// <param name="documentSubmissionId"></param>
        /// <returns></returns>
        public bool HasItemsInPostRoom( string documentSubmissionId )
        {
            // A null or blank id returns false without decoding.
            if ( string.IsNullOrWhiteSpace ( documentSubmissionId ) )
            {
                return false;
            }

            // The id arrives Base64-encoded; invalid Base64 or a non-integer result throws.
            int decodedId = int.Parse( StringHelper.Base64Decode( documentSubmissionId ) );

            // Only items with a PDFId are checked, because GetItemsByDocumentSubmissionId filters
            // the rest out.
            return GetItemsByDocumentSubmissionId ( decodedId ).Any ( x => x.StatusId == ( int ) PostStatusTypes.PostRoom );
        }

        /// <summary>
        /// Gets document submissions by status.
        /// </summary>
        /// <param name="statusType">The status type</param>
        public IEnumerable<DocumentSubmission> GetByStatus ( DocumentSubmissionStatusTypes statusType )
        {
            // Returned as IEnumerable, but still a deferred and tracked query: each enumeration
            // runs it again, and the entities it yields can be changed and saved.
            return this.DbContext.DocumentSubmissions.Where( x => x.StatusId == ( int ) statusType );
        }

        /// <summary>
        /// Saves the document submission errors.
        /// </summary>
        /// <param name="documentSubmission"></param>
        /// <param name="fileErrors"></param>
        public void SaveErrors( DocumentSubmissionModel documentSubmission, List<FileError> fileErrors )
        {
            // Maps the whole list at once. Every mapped error is then bound to this submission,
            // whatever the mapping set.
            List<DocumentSubmissionError> errors = this.Mapper.GetMappedObject<List<FileError>, List<DocumentSubmissionError>>( fileErrors );

            foreach ( DocumentSubmissionError error in errors )
            {
                error.DocumentSubmissionId = documentSubmission.Id;
                // The predicate passed to AddIfNotExists treats an error as a duplicate when it
                // has the same submission, start page, end page and reason.
                this.DbContext.DocumentSubmissionErrors.AddIfNotExists( error, x => x.DocumentSubmissionId == documentSubmission.Id && x.StartPage == error.StartPage && x.EndPage == error.EndPage && x.Reason == error.Reason );
            }

            this.DbContext.SaveChanges( );
        }

        /// <summary>
        /// Gets document submission errors by document submission.
        /// </summary>
        /// <param name="documentSubmission"></param>
        /// <returns></returns>
        public IEnumerable<DocumentSubmissionError> GetErrorsByDocumentSubmission( DocumentSubmissionModel documentSubmission )
        {
            // Returns null when the submission does not exist and an empty query when it exists
            // without errors, so callers can tell the two cases apart.
            DocumentSubmission submission = this.DbContext.DocumentSubmissions.Find(documentSubmission.Id);

            return submission != null ? this.DbContext.DocumentSubmissionErrors.Where( x => x.DocumentSubmissionId == documentSubmission.Id ) : null;
        }

        /// <summary>
        /// A recovery sweep in three independent steps. It sets statuses on tracked entities
        /// directly, so unlike Update it also changes submissions that are Cancelling.
        /// </summary>
        public void RestartDocumentSubmissions()
        {
            // A preflight submission counts as stuck when none of its items is processed or
            // errored and the row has not been updated for five minutes.
            var beforeFiveMins = DateTime.UtcNow.AddMinutes(-5);

            var documentSubmissionsOnPreflight = DbContext.DocumentSubmissions
                .Where(x =>
                    x.StatusId == ( int )DocumentSubmissionStatusTypes.PreFlightProcessingItems
                    && x.ProcessedItemsCount + x.ErrorsCount == 0
                    && x.UpdatedDate < beforeFiveMins)
                .ToList();

            if (documentSubmissionsOnPreflight.Any())
            {
                // Counters are reset so the rerun starts from zero, and TotalItemsCount is
                // cleared.
                foreach (var item in documentSubmissionsOnPreflight)
                {
                    item.StatusId = (int)DocumentSubmissionStatusTypes.Cancelling;
                    item.TotalItemsCount = null;
                    item.ProcessedItemsCount = 0;
                    item.ErrorsCount = 0;
                    item.SingleItemTimeInMilliseconds = 0;
                }

                // Cancelling is saved for the whole set first. After a 500 ms pause, each
                // submission is switched to PreFlightProcessQueued on its own.
                DbContext.SaveChanges();

                //resent submissions to the preflight process
                Thread.Sleep(TimeSpan.FromSeconds(0.5).Milliseconds);

                logger.LogInfo("Restarting submissions. Submission Ids: "
                    + JsonConvert.SerializeObject(documentSubmissionsOnPreflight.Select(x => x.Id)));

                // Each submission is saved separately with a 200 ms pause, so three stuck
                // submissions spend about 0.5 + 3 × 0.2 = 1.1 seconds sleeping in this step.
                foreach (var item in documentSubmissionsOnPreflight)
                {
                    item.StatusId = ( int )DocumentSubmissionStatusTypes.PreFlightProcessQueued;

                    DbContext.SaveChanges();

                    Thread.Sleep(TimeSpan.FromSeconds(0.2).Milliseconds);
                }
            }

            // An Initializing submission counts as stuck one minute after creation if no item is
            // processed or errored. It moves to ProcessingItems with its counters reset, without a
            // preflight rerun.
            var beforeOneMin = DateTime.UtcNow.AddMinutes(-1);

            var intializingDocumentSubmissions = DbContext.DocumentSubmissions
                .Where(x =>
                    x.StatusId == ( int )DocumentSubmissionStatusTypes.Initializing
                    && x.ProcessedItemsCount + x.ErrorsCount == 0
                    && x.CreatedDate < beforeOneMin)
                .ToList();

            if (intializingDocumentSubmissions.Any())
            {
                foreach (var item in intializingDocumentSubmissions)
                {
                    item.StatusId = ( int )DocumentSubmissionStatusTypes.ProcessingItems;
                    item.TotalItemsCount = null;
                    item.ProcessedItemsCount = 0;
                    item.ErrorsCount = 0;
                    item.SingleItemTimeInMilliseconds = 0;
                }

                DbContext.SaveChanges();
            }

            //restart 0 level error rooms
            var emptyItems = DbContext.PostItems.Where(x => x.PDFId == null && (x.StatusId == ( int )PostStatusTypes.PostTray || x.StatusId == ( int )PostStatusTypes.PostRoom)).ToList();

            // Post items in the post tray or post room without a PDFId are moved to ErrorRoom. The
            // list named postBatches collects the owning DocumentSubmissions. Only Regular ones
            // are re-queued for preflight with reset counters; for other types only the items
            // move.
            var postBatches = new List<DocumentSubmission>();

            foreach (var item in emptyItems)
            {
                item.StatusId = ( int )PostStatusTypes.ErrorRoom;

                // Reached through the item's PostBatch navigation. When several items share a
                // submission, Find returns the instance already tracked.
                var postBatch = DbContext.DocumentSubmissions.Find(item.PostBatch.DocumentSubmissionId);

                if (postBatch.TypeId == (int)PostTypes.Regular)
                {
                    postBatch.StatusId = (int)DocumentSubmissionStatusTypes.PreFlightProcessQueued;
                    postBatch.TotalItemsCount = null;
                    postBatch.ProcessedItemsCount = 0;
                    postBatch.ErrorsCount = 0;
                    postBatch.SingleItemTimeInMilliseconds = 0;

                    postBatches.Add(postBatch);
                }
            }

            // Both lists are written with BulkUpdate rather than SaveChanges, even when they are
            // empty.
            DbContext.BulkUpdate(emptyItems);

            DbContext.BulkUpdate(postBatches);
        }

        /// <summary>
        /// Gets the errors by document submission Id
        /// </summary>
        /// <param name="documentSubmissionId">Document submission id</param>
        /// <returns>Returns IQueryable of FileError</returns>
        internal IQueryable<FileError> GetErrors(int documentSubmissionId)
        {
            // Maps the untracked error query to FileError; the result stays deferred.
            return this.GetDocumentSubmissionErrors(documentSubmissionId).To<FileError>();
        }

        /// <summary>
        /// Gets the document submission attachments by submission id.
        /// </summary>
        /// <param name="documentSubmissionId">The document submission id.</param>
        /// <returns></returns>
        public IEnumerable<DocumentSubmissionAttachment> GetDocumentSubmissionAttachments(int documentSubmissionId)
        {
            // A deferred, tracked query; changes to the returned attachments can be saved through
            // UpdateDocumentSubmissionAttachment.
            return DbContext.DocumentSubmissionAttachments.Where(x => x.DocumentSubmissionId == documentSubmissionId);
        }

        /// <summary>
        /// Gets the document submission attachment by id.
        /// </summary>
        /// <param name="documentSubmissionAttachmentId">The document submission attachment id.</param>
        /// <returns></returns>
        public DocumentSubmissionAttachment GetDocumentSubmissionAttachmentById(int documentSubmissionAttachmentId)
        {
            // Returns null when no attachment has this Id.
            return DbContext.DocumentSubmissionAttachments.FirstOrDefault(x => x.Id == documentSubmissionAttachmentId);
        }

        /// <summary>
        /// Gets the document submission errors.
        /// </summary>
        /// <param name="documentSubmissionId"></param>
        /// <returns></returns>
        public IQueryable<DocumentSubmissionError> GetDocumentSubmissionErrors(int documentSubmissionId)
        {
            // With AsNoTracking, the returned errors are snapshots that this context does not
            // track.
            return DbContext.DocumentSubmissionErrors.Where( x => x.DocumentSubmissionId == documentSubmissionId ).AsNoTracking( );
        }

        /// <summary>
        /// Adds the document submission error.
        /// </summary>
        /// <param name="documentSubmissionId"></param>
        /// <param name="reason"></param>
        /// <param name="startPage"></param>
        /// <param name="endPage"></param>
        public void AddDocumentSubmissionError(int documentSubmissionId, string reason, int startPage, int endPage)
        {
            // Added directly, without the duplicate check that SaveErrors applies.
            DocumentSubmissionError documentSubmissionError = new DocumentSubmissionError
                                                              {
                                                                  CreatedDate = DateTime.Now,
                                                                  DocumentSubmissionId = documentSubmissionId,
                                                                  Reason = reason,
                                                                  StartPage = startPage,
                                                                  EndPage = endPage
                                                              };

            DbContext.DocumentSubmissionErrors.Add(documentSubmissionError);

            DbContext.SaveChanges();
        }

        /// <summary>
        /// Sets preflighted fields and updates to PreFlightProcessQueued status.
        /// </summary>
        /// <param name="documentSubmissionId">The document submission Id.</param>
        /// <returns></returns>
        public DocumentSubmissionModel SetPreflightedFieldsAndStatus(int documentSubmissionId)
        {
            // The submission must exist: FirstOrDefault yields null for an unknown Id, and the
            // next line then throws.
            DocumentSubmission documentSubmission = DbContext.DocumentSubmissions.FirstOrDefault(x => x.Id == documentSubmissionId);

            documentSubmission.StatusId = ( int )DocumentSubmissionStatusTypes.PreFlightProcessQueued;
            // Each call picks a fresh random name of the form <guid>.pdf, so a second call
            // replaces the first name. The size is copied from OriginalFileSize.
            documentSubmission.PreflightedFileName = $"{Guid.NewGuid()}.pdf";
            documentSubmission.PreflightedFileSize = documentSubmission.OriginalFileSize;

            DbContext.SaveChanges();

            return this.Mapper.GetMappedObject<DocumentSubmission, DocumentSubmissionModel>(documentSubmission);
        }

        /// <summary>
        /// Gets number document submissions which are on preflight processing state or processing state.
        /// </summary>
        /// <param name="organizationId">Organization id</param>
        /// <returns>Returns number document submissions which are on preflight processing state or processing state.</returns>
        public int GetProcessingMergeSubmissionsCount( int organizationId )
        {
            // Relies on the numeric order of DocumentSubmissionStatusTypes: every status from
            // PreFlightProcessQueued up to, but not including, Cancelled counts as in progress.
            // Only Merge submissions are counted, and the organization comes from the posting
            // user's profile.
            return this.DbContext.DocumentSubmissions.Where( x => x.TypeId == ( int ) PostTypes.Merge &&
                                                                  x.StatusId >= ( int ) DocumentSubmissionStatusTypes.PreFlightProcessQueued &&
                                                                  x.StatusId < ( int ) DocumentSubmissionStatusTypes.Cancelled ).Count( x => x.PostedByUserProfile.OrganizationId == organizationId );
        }
    }
}
