using ElnoLix.BL.Extensions;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.BL.Model;
using ElnoLix.BL.Model.EmailModels;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;
using ElnoLix.Utilities.Messages;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net;

namespace ElnoLix.BL.Managers
{
    /// <summary>
    /// Puts post-room items into production batches: the items of one transfer file name go into
    /// one batch, each item records its batch, and the batch's file list is uploaded to the
    /// print partner's FTP server.
    /// </summary>
    public class TransferManager : BaseManager, ITransferManager
    {
        private readonly NLogLogger logger = new NLogLogger("transfer-manager");
        private readonly string ftpHost = System.Configuration.ConfigurationManager.AppSettings["ftpHost"];
        private readonly string ftpPort = System.Configuration.ConfigurationManager.AppSettings["ftpPort"];
        private readonly string ftpUsername = System.Configuration.ConfigurationManager.AppSettings["ftpUsername"];
        private readonly string ftpPassword = System.Configuration.ConfigurationManager.AppSettings["ftpPassword"];
        private readonly string ftpFolder = System.Configuration.ConfigurationManager.AppSettings["ftpFolder"];
        private readonly string recipient = System.Configuration.ConfigurationManager.AppSettings["customRecipient"];
        private bool ftpUnavailable;

        /// <summary>
        /// Post-room items with a PDF whose batching has not started, oldest first. A read-only
        /// listing is not tracked; batching needs tracked items to record their batch.
        /// </summary>
        public IEnumerable<PostItem> GetAllItemsPendingBatching(bool readOnly)
        {
            var items = DbContext.PostItems
                .Include(x => x.PostBatch.UserProfile.Organization)
                .Where(x => x.StatusId == (int)PostStatusTypes.PostRoom && x.PDFId != null
                            && x.BatchStatusId == (int)PostItemBatchStatusTypes.NotStarted)
                .OrderBy(x => x.CreatedDate);
            return (readOnly ? items.AsNoTracking() : items).ToList();
        }

        /// <summary>
        /// The configured quantity for the item's transfer file name, or no limit when none is set.
        /// </summary>
        public int GetQuantity(bool sorted, PostItem item)
        {
            var fileName = item.TransferFileName(sorted);
            var config = DbContext.QuantityConfigs.FirstOrDefault(x => x.JobID == fileName);
            return config != null && config.Quantity > 0 ? config.Quantity : int.MaxValue;
        }

        /// <summary>
        /// Batches every pending item (only the fast-tracked ones when asked), one batch per
        /// transfer file name and configured quantity. Manual batching is held off meanwhile.
        /// </summary>
        public void AutomaticBatch(bool onlyFastTrack)
        {
            var configuration = DbContext.Configurations.FirstOrDefault();
            SetAutomaticBatchInProgress(configuration, true);
            try
            {
                var pending = GetAllItemsPendingBatching(false).ToList();
                // Items that are not sorted go out unsorted (UNS) or fast-tracked (FAST), whatever their class.
                var sorted = onlyFastTrack ? new List<PostItem>() : pending.WhereSorted().ToList();
                var groups = sorted.GroupBy(x => x.TransferFileName(true)).Select(g => new { Sorted = true, Items = g })
                    .Concat((onlyFastTrack ? pending.WhereFastTracked() : pending.Except(sorted))
                        .GroupBy(x => x.TransferFileName(false)).Select(g => new { Sorted = false, Items = g }));

                foreach (var group in groups.ToList())
                {
                    var quantity = GetQuantity(group.Sorted, group.Items.First());
                    var items = group.Items.ToList();
                    // Once the FTP server can't be reached, the remaining items stay pending for the next run.
                    for (var start = 0; start < items.Count && !ftpUnavailable; start += quantity)
                    {
                        var batch = new Batch
                        {
                            Name = group.Items.Key,
                            StatusId = (int)BatchStatusTypes.CreateStarted,
                            IsSorted = group.Sorted,
                            IsFastrack = group.Items.Key.Contains("_FAST"),
                            ApplyDefaultQuantity = true,
                            Quantity = quantity,
                            CreatedDate = DateTime.UtcNow
                        };
                        DbContext.Batches.Add(batch);
                        DbContext.SaveChanges();
                        GroupByTransferFileNameAndTransmit(items.Skip(start).Take(quantity), batch);
                    }
                }
            }
            finally
            {
                SetAutomaticBatchInProgress(configuration, false);
            }
        }

        /// <summary>
        /// Records the batch on each item and uploads one file list per transfer file name to the FTP
        /// server; the batch ends as TransferFinished, or Failed when a list could not be uploaded.
        /// </summary>
        public void GroupByTransferFileNameAndTransmit(IEnumerable<PostItem> items, Batch batch)
        {
            // A batch another manager loaded (manual batching) is saved through this context's own copy.
            batch = DbContext.Batches.Find(batch.Id) ?? batch;
            batch.IsBatching = true;
            batch.StatusId = (int)BatchStatusTypes.TransferStarted;
            if (string.IsNullOrEmpty(batch.BatchCode))
            {
                batch.BatchCode = $"B{batch.Id:D6}";
            }
            DbContext.SaveChanges();

            var failed = false;
            foreach (var group in items.ToList().GroupBy(x => x.TransferFileName(batch.IsSorted)))
            {
                var fileName = $"{group.Key}_{batch.BatchCode}.csv";
                var filePath = Path.Combine(Path.GetTempPath(), fileName);
                File.WriteAllLines(filePath, new[] { "URN,PDF,Pages,Recipient,PostCode" }
                    .Concat(group.Select(x => $"{x.UniqueNumberReference},{x.PDFId},{x.PageCount},\"{x.Recipient}\",{x.PostCode}")));
                if (ftpUnavailable || !Upload(filePath, fileName))
                {
                    logger.LogError($"Transfer file {fileName} could not be uploaded. BatchId: {batch.Id}");
                    failed = true;
                    continue;
                }
                File.Delete(filePath);

                foreach (var item in group)
                {
                    item.CurrentBatchId = batch.Id;
                    item.BatchStatusId = (int)PostItemBatchStatusTypes.Batched;
                    item.BatchedDate = DateTime.UtcNow;
                    item.UpdatedDate = DateTime.UtcNow;
                    DbContext.PostItemBatches.Add(new PostItemBatch { PostItemId = item.Id, BatchId = batch.Id, BatchFileName = fileName });
                }
                logger.LogInfo($"Transferred {group.Count()} items as {fileName}. BatchId: {batch.Id}");
            }

            batch.IsBatching = false;
            batch.StatusId = (int)(failed ? BatchStatusTypes.Failed : BatchStatusTypes.TransferFinished);
            DbContext.SaveChanges();
        }

        /// <summary>
        /// Batches the given items (base64 ids) again for printing, one batch per transfer file
        /// name, created by the user. Ids of unknown or never-printed items are returned as errors.
        /// </summary>
        public BatchModel ReprintItems(List<string> itemIds, Guid userProfileId)
        {
            var result = new BatchModel { Processed = new List<string>(), Errors = new List<string>() };
            var ids = itemIds.ToDictionary(x => x, x => int.Parse(StringHelper.Base64Decode(x)));
            var values = ids.Values.ToList();
            var items = DbContext.PostItems.Include(x => x.PostBatch.UserProfile.Organization)
                .Where(x => values.Contains(x.Id) && x.PDFId != null && x.BatchStatusId == (int)PostItemBatchStatusTypes.Batched).ToList();

            var groups = items.ReprintsWhereSorted().GroupBy(x => x.TransferFileName(true)).Select(g => new { Sorted = true, Items = g })
                .Concat(items.ReprintsWhereUnsorted().GroupBy(x => x.TransferFileName(false)).Select(g => new { Sorted = false, Items = g }))
                .ToList();
            foreach (var group in groups)
            {
                var batch = new Batch
                {
                    Name = group.Items.Key,
                    StatusId = (int)BatchStatusTypes.CreateStarted,
                    IsSorted = group.Sorted,
                    IsFastrack = group.Items.Key.Contains("_FAST"),
                    Quantity = group.Items.Count(),
                    CreatedByUserProfileId = userProfileId,
                    CreatedDate = DateTime.UtcNow
                };
                DbContext.Batches.Add(batch);
                DbContext.SaveChanges();
                GroupByTransferFileNameAndTransmit(group.Items, batch);
            }

            var batched = groups.SelectMany(g => g.Items).Select(x => x.Id).ToList();
            foreach (var id in ids)
            {
                (batched.Contains(id.Value) ? result.Processed : result.Errors).Add(id.Key);
            }
            return result;
        }

        /// <summary>
        /// Uploads the file to the FTP server's folder. When the server can't be reached, the
        /// recipient of the job's failure mails is told once.
        /// </summary>
        private bool Upload(string filePath, string fileName)
        {
            try
            {
                var request = (FtpWebRequest)WebRequest.Create($"ftp://{ftpHost}:{ftpPort}/{ftpFolder}/{fileName}");
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.Credentials = new NetworkCredential(ftpUsername, ftpPassword);
                var content = File.ReadAllBytes(filePath);
                using (var stream = request.GetRequestStream())
                    stream.Write(content, 0, content.Length);
                using (request.GetResponse())
                    return true;
            }
            catch (WebException ex)
            {
                logger.LogError($"FTP upload of {fileName} failed: {ex.Message}");
                if (ex.Status != WebExceptionStatus.ProtocolError)
                {
                    ftpUnavailable = true;
                    new MvcEmailManager().SendOpusUnavailableEmail(new EmailModel { ToEmail = recipient, Subject = Messages.Email.OpusUnavailable });
                }
                return false;
            }
        }

        private void SetAutomaticBatchInProgress(Configuration configuration, bool inProgress)
        {
            if (configuration != null)
            {
                configuration.AutomaticBatchInProgress = inProgress;
                DbContext.SaveChanges();
            }
        }
    }
}
