/*
 * Manages print batches of post items. Pending items come from TransferManager, are split into
 * sorted, unsorted or fast-track sets, and are grouped by transfer file name, with each group name
 * serving as a batch name. A user request stores a Batch row in Waiting state.
 * ProcessPendingBatches later takes each Waiting batch, selects items from its group up to its
 * quantity, and hands them to TransferManager to transmit. Around this sit the rule for when
 * manual batching is offered, status and history updates, and a paged batch listing built in
 * memory.
 */
using ElnoLix.DL;
using System;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.BL.Model;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using ElnoLix.BL.Extensions;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using System.Data.Entity;
using System.Threading.Tasks;

namespace ElnoLix.BL.Managers
{
    public class BatchManager : BaseManager, IBatchManager
    {
        private readonly TransferManager transferManager;
        private readonly NLogLogger logger;
        /// <summary>
        /// Both offsets are read from app settings when the manager is constructed; a missing or
        /// non-numeric value makes int.Parse throw, so construction fails.
        /// </summary>
        private readonly int DailyCOPSOffsetInMinutes = int.Parse(System.Configuration.ConfigurationManager.AppSettings["DailyCOPSOffsetInMinutes"]);
        private readonly int FastrackCOPSOffsetInMinutes = int.Parse(System.Configuration.ConfigurationManager.AppSettings["FastrackCOPSOffsetInMinutes"]);

        public BatchManager()
        {
            transferManager = new TransferManager();
            logger = new NLogLogger("batch-manager");
        }

        public IEnumerable<PendingBatchModel> GetPendingSortedPostBatches()
        {
            // Sorted groups use the sorted form of the transfer file name, while unsorted and
            // fast-track groups use the unsorted form. BatchItemsByBatchId rebuilds the same key
            // from the batch's IsSorted flag.
            var sortedItems = transferManager.GetAllItemsPendingBatching(true).WhereSorted()
                .GroupBy(x => x.TransferFileName(true));

            return CreatePostBatchModel(sortedItems);
        }

        public IEnumerable<PendingBatchModel> GetPendingUnsortedPostBatches()
        {
            var unSortedItems = transferManager.GetAllItemsPendingBatching(true).WhereUnsorted()
                .GroupBy(x => x.TransferFileName(false));

            return CreatePostBatchModel(unSortedItems);
        }

        public IEnumerable<PendingBatchModel> GetPendingFastTrackBatches()
        {
            var unSortedItems = transferManager.GetAllItemsPendingBatching(true).WhereFastTracked()
                .GroupBy(x => x.TransferFileName(false));

            return CreatePostBatchModel(unSortedItems);
        }

        public void BatchItemsByBatchId(int batchId)
        {
            logger.LogInfo($"Start batching batch. BatchId: {batchId}");

            var batch = DbContext.Batches.Find(batchId);
            if (batch == null)
            {
                logger.LogInfo($"Batch not found. BatchId: {batchId}");
                return;
            }

            var pendingItems = transferManager.GetAllItemsPendingBatching(false).OrderBy(x => x.CreatedDate);
            // IsSorted takes priority over IsFastrack, and a batch that is neither takes the
            // unsorted items. The grouping must produce the same key the pending lists showed,
            // because the group is found by the batch's name.
            var batches = (batch.IsSorted ? pendingItems.WhereSorted() : batch.IsFastrack ? pendingItems.WhereFastTracked() : pendingItems.WhereUnsorted())
            .GroupBy(x => x.TransferFileName(batch.IsSorted));

            var batchToProcess = batches.FirstOrDefault(x => x.Key == batch.Name);
            // When the named group is gone or empty, the batch is marked NoItemsFound and saved,
            // so it is no longer Waiting and ProcessPendingBatches does not pick it up again.
            if (batchToProcess == null || !batchToProcess.Any())
            {
                logger.LogInfo($"No items found for batching. BatchId: {batchId}");
                batch.StatusId = (int)BatchStatusTypes.NoItemsFound;
                DbContext.SaveChanges();
                return;
            }

            // ApplyDefaultQuantity replaces the stored quantity with TransferManager's default for
            // the first item of the group.
            var quantity = !batch.ApplyDefaultQuantity ? batch.Quantity : transferManager.GetQuantity(batch.IsSorted, batchToProcess.First());
            logger.LogInfo($"Batching quantity - {quantity}. BatchId: {batchId}");

            // Take keeps the first items of the group, which were ordered by CreatedDate before
            // grouping; a quantity larger than the group takes all of it.
            var items = batchToProcess
            .Take(quantity);
            transferManager.GroupByTransferFileNameAndTransmit(items, batch);
        }

        /// <summary>
        /// Only stores the request; nothing is transmitted until ProcessPendingBatches picks up the
        /// Waiting batch.
        /// </summary>
        public void CreateManualBatch(string batchName, bool sorted, bool applyDefaultQuantity, int quantity, Guid userId)
        {
            // IsFastrack is set only when the name contains "_FAST", and the match is
            // case-sensitive.
            Batch batch = new Batch
            {
                Name = batchName,
                StatusId = (int)BatchStatusTypes.Waiting,
                IsSorted = sorted,
                IsFastrack = batchName.Contains("_FAST"),
                ApplyDefaultQuantity = applyDefaultQuantity,
                Quantity = quantity,
                CreatedByUserProfileId = userId
            };

            DbContext.Batches.Add(batch);
            DbContext.SaveChanges();
        }

        public bool IsManualBatchingAllowed()
        {
            var currentDateTime = DateTime.Now;
            var currentTimeSpan = currentDateTime.TimeOfDay;
            // Takes the latest batch created today that has no creating user profile, and refuses
            // manual batching until ten minutes after it. With no such batch the time is null, the
            // lifted comparison is false, and this check passes.
            var lastManualBatch = DbContext.Batches.Where(x=>x.CreatedDate > DateTime.Today && x.CreatedByUserProfile == null)
                .OrderByDescending(x =>x.CreatedDate).FirstOrDefault();
            TimeSpan? lastManualBatchTime = lastManualBatch?.CreatedDate
                .AddMinutes(10).TimeOfDay;
            if (currentTimeSpan <= lastManualBatchTime)
                return false;

            // Manual batching is also refused near each cut-off, shifted by its offset. With a
            // late cut-off of 16:00 and an offset of 30, it is refused from 16:15 to 16:45
            // inclusive. Around the fast-track cut-off the window is 10 minutes on each side.
            var lateCutOffBatch = ConfigurationSetting.LateCutOffTime.Add(TimeSpan.FromMinutes(DailyCOPSOffsetInMinutes));
            var fastrackCutOffBatch = ConfigurationSetting.FastTrackingCutOffTime.Add(TimeSpan.FromMinutes(FastrackCOPSOffsetInMinutes));
            var isLateBatch = Math.Abs((currentTimeSpan - lateCutOffBatch).TotalMinutes) > 15;
            var isFastBatch = Math.Abs((currentTimeSpan - fastrackCutOffBatch).TotalMinutes) > 10;
            // With no configuration row, no automatic batch is treated as in progress. An
            // automatic batch in progress always blocks manual batching.
            return DbContext.Configurations.FirstOrDefault()?.AutomaticBatchInProgress != true && isLateBatch && isFastBatch;
        }

        private IEnumerable<PendingBatchModel> CreatePostBatchModel(IEnumerable<IGrouping<string, PostItem>> items)
        {
            // One model is built per group, carrying its name and item count.
            List<PendingBatchModel> batches = items.Select(x => new PendingBatchModel
            {
                BatchName = x.Key,
                ItemsCount = x.Count()
            }).ToList();

            // This is computed once, so every row gets the same CanBatch value.
            var isManualBatchingAllowed = IsManualBatchingAllowed();
            foreach (var batch in batches)
            {
                // The latest batch with that name decides the row's state, so a group never
                // batched gets a null status and IsBatching false.
                var latestBatch =
                    DbContext.Batches.Where(x => x.Name == batch.BatchName).OrderByDescending(x => x.CreatedDate)
                        .FirstOrDefault();
                // A Waiting batch counts as batching even with its IsBatching flag unset, so the
                // row shows as in progress from the moment of the request.
                batch.IsBatching = latestBatch?.IsBatching == true || latestBatch?.StatusId == (int)BatchStatusTypes.Waiting;
                batch.CanBatch = isManualBatchingAllowed;
                batch.StatusId = latestBatch?.StatusId;
            }
            return batches;
        }

        public void ProcessPendingBatches()
        {
            // The ids are read into a list first, so the query has finished before each batch is
            // processed and saved.
            var waitingBatches =
                DbContext.Batches.Where(x => x.StatusId == (int)BatchStatusTypes.Waiting).Select(x => x.Id).ToList();
            foreach (var waitingBatchId in waitingBatches)
            {
                BatchItemsByBatchId(waitingBatchId);
            }
        }
        
        public Task<List<BatchAction>> GetBatchActions()
        {
            return Task.Run(() => DbContext.BatchActions.ToList());
        }

        public async Task<BatchAction> GetBatchActiobById(int batchActionId)
        {
            return await DbContext.BatchActions.FirstOrDefaultAsync(x => x.Id == batchActionId);
        }

        /// <summary>
        /// This and the other FirstOrDefault lookups return null when no row matches.
        /// </summary>
        public async Task<Batch> GetBatchById(int batchId)
        {
            return await DbContext.Batches.FirstOrDefaultAsync(x => x.Id == batchId);
        }
        
        public void SetBatchStatus(Batch batch, BatchStatus batchStatus)
        {
            // SaveChanges writes every change the context tracks, not only this status.
            batch.StatusId = batchStatus.Id;
            DbContext.SaveChanges();
        }

        public BatchStatus GetBatchStatusById(int id)
        {
            return DbContext.BatchStatuses.FirstOrDefault(x => x.Id == id);
        }

        public BatchHistory CreateBatchHistory(Batch batch, UserProfile userProfile, BatchStatusTypes fromStatus,
            BatchStatusTypes toStatus, Equipment equipment, string batchIssue, bool needReprinting)
        {
            // userProfile and equipment are dereferenced, so both must be non-null. The history
            // row is saved at once with a UTC timestamp.
            var batchHistory = new BatchHistory
            {
                BatchId = batch.Id,
                UpdatedByUserProfileId = userProfile.Id,
                FromStatusId = (int)fromStatus,
                ToStatusId = (int)toStatus,
                EquipmentId = equipment.Id,
                BatchIssue = batchIssue,
                NeedReprinting = needReprinting,
                CreatedDate = DateTime.UtcNow
            };
            DbContext.BatchHistories.Add(batchHistory);
            DbContext.SaveChanges();

            return batchHistory;
        }

        public BatchHistory GetBatchHistoryById(int id)
        {
            return DbContext.BatchHistories.FirstOrDefault(x => x.Id == id);
        }

        public async Task<Batch> GetBatchByBatchCode(string batchCode)
        {
            return await DbContext.Batches.FirstOrDefaultAsync(x => x.BatchCode== batchCode);
        }

        /// <summary>
        /// A page of the batches with their status name, their last change (when and by whom) and the
        /// Royal Mail manifests of their items.
        /// </summary>
        public Paginator<BatchDetails> GetBatchesPaginated(int page, int numberOfItems, string orderBy, bool isAscending, Dictionary<string, object> filters)
        {
            // Read whole and joined in memory: the SQLite provider has no APPLY joins.
            var changes = (from h in DbContext.BatchHistories
                           join u in DbContext.UserProfiles on h.UpdatedByUserProfileId equals u.Id
                           select new { h.BatchId, h.CreatedDate, UserName = u.FirstName + " " + u.LastName }).ToList()
                .GroupBy(h => h.BatchId).ToDictionary(g => g.Key, g => g.OrderByDescending(h => h.CreatedDate).First());
            // The Royal Mail manifests that the batch's items were submitted in, one entry per manifest.
            var manifests = (from link in DbContext.PostItemBatches
                             join item in DbContext.PostItems on link.PostItemId equals item.Id
                             join manifestBatch in DbContext.RoyalMailManifestBatches on item.RoyalMailManifestBatchId equals (int?)manifestBatch.Id
                             join manifest in DbContext.RoyalMailManifests on manifestBatch.RoyalMailManifestId equals manifest.Id
                             select new { link.BatchId, manifest.ManifestId, Status = manifest.Status.Name, manifest.SubmissionDate })
                .Distinct().ToList().ToLookup(m => m.BatchId);
            // Every batch is loaded. A batch with no history gets a null LastChange, and one with
            // no manifests gets an empty list, because the lookup returns an empty sequence for an
            // absent key.
            var batches = DbContext.Batches.ToList().Select(b => new
            {
                Batch = b,
                LastChange = changes.TryGetValue(b.Id, out var change) ? change : null,
                Manifests = manifests[b.Id].ToList()
            });

            // Status is the enum name of StatusId, and an id with no enum member shows as its
            // number. ManifestId, ManifestStatus and SubmittedDate come from the same manifest
            // list, so their entries line up by position.
            var query = batches.Select(x => new BatchDetails
            {
                BatchId = x.Batch.Id,
                BatchReference = x.Batch.BatchCode,
                Name = x.Batch.Name,
                Status = ((BatchStatusTypes)x.Batch.StatusId).ToString(),
                ManifestId = x.Manifests.Select(m => m.ManifestId),
                ManifestStatus = x.Manifests.Select(m => m.Status),
                SubmittedDate = x.Manifests.Select(m => m.SubmissionDate),
                CreatedDate = x.Batch.CreatedDate,
                UpdatedDate = x.LastChange?.CreatedDate,
                UpdatedBy = x.LastChange?.UserName
            }).AsQueryable();

            // Ordering falls back to CreatedDate when none is given, and the query handed over
            // wraps objects already in memory.
            return new Paginator<BatchDetails>(DbContext, page, numberOfItems, orderBy ?? "CreatedDate",
                isAscending ? OrderDirection.Ascending : OrderDirection.Descending, filters, null, query);
        }
    }
}
