/*
 * Appends custom attachments to a PDF. Each name in the list is downloaded from the configured
 * storage bucket into a CustomAttachments subfolder of the processing folder. It is then checked
 * for password protection, resized to A4 and merged into the target file, and the local copy is
 * deleted. ProcessAttachments drives the loop, GetFile does the download with retries, and
 * DeleteFile removes temporary copies, only logging failures. Processing stops at the first
 * attachment that cannot be read, is password protected or fails to merge, and the out lists then
 * hold what was merged up to that point.
 */
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Model;
using ElnoLix.DL.Entities;
using ElnoLix.PDF;
using ElnoLix.Utilities.Enums;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace ElnoLix.BL.Managers.API
{
    public class CustomAttachmentsManager : BaseManager
    {
        S3StorageManager s3StorageManager;
        PdfManipulator pdfManipulator;
        DocumentIntelligenceManager documentIntelligenceManager;
        NLogLogger logger;
        /// <summary>
        /// Read once per instance from the application settings, where a missing key leaves it
        /// null; every download in ProcessAttachments uses this bucket.
        /// </summary>
        private readonly string amazonBucketName = System.Configuration.ConfigurationManager.AppSettings["AmazonBucketCustomAttachmentsPreflighted"];

        public CustomAttachmentsManager()
        {
            s3StorageManager = new S3StorageManager(null, null, null);
            pdfManipulator = new PdfManipulator();
            documentIntelligenceManager = new DocumentIntelligenceManager();
            logger = new NLogLogger("custom_attachments_log");
        }

        /// <summary>
        /// Create a copy of file. Download custom attachment files, resized to A4 Format and merge them to the new file.
        /// Last merged file have to be in odd page numbers for duplex print order. 
        /// </summary>
        public bool ProcessAttachments(string file, List<string> customAttachmentsList, string processingFolder, PostBatch batch, out List<PostItemAttachmentModel> processedAttachments, out ReasonTypes? reason, out List<string> messages)
        {
            processedAttachments = new List<PostItemAttachmentModel>();
            reason = null;
            messages = new List<string>();
            // A null or empty list counts as success with nothing merged, and the target file is
            // left untouched.
            if (customAttachmentsList == null || customAttachmentsList.Count == 0)
            {
                return true;
            }

            bool isDuplex = batch.IsDuplex;
            var counter = 0;
            foreach (var item in customAttachmentsList)
            {
                var attachmentFile = string.Empty;
                try
                {
                    attachmentFile = GetFile(amazonBucketName, item, processingFolder);
                }
                catch (Exception e)
                {
                    throw e;
                }

                // The target's page count is read again on each pass, so it includes attachments
                // merged earlier; a negative value means it could not be read and ends processing
                // with false, setting no reason and no message.
                int pageCount = pdfManipulator.GetPageCount(file, out string strMessage);
                if (pageCount < 0)
                {
                    DeleteFile(attachmentFile);
                    return false;
                }

                bool isAddBlankPage = false;
                // In duplex the attachment must start on a new sheet: with the target at 3 pages a
                // blank fourth page is requested, so the attachment begins on page 5, the front of
                // the third sheet; with 4 pages nothing is added.
                if (isDuplex && pageCount % 2 == 1)
                {
                    isAddBlankPage = true;
                }

                // Check if custom attachment is password protected.
                if (documentIntelligenceManager.IsPasswordProtected(attachmentFile))
                {
                    reason = ReasonTypes.PasswordProtectedPDFAttachment;

                    // For each document in customAttachmentList, check if it is password protected.
                    // Create a filename:FilePath custom object, filter only isPasswordProtected documents and get the indices
                    var passwordProtectedNameFilePath = customAttachmentsList
                                            .Select(x =>
                                            {
                                                string attFilePath = GetFile(amazonBucketName, x, processingFolder);
                                                if (documentIntelligenceManager.IsPasswordProtected(attFilePath))
                                                {
                                                    return new { FilePath = attFilePath, Name = x };
                                                }
                                                else
                                                    return null;
                                            })
                                            .Where(x => x != null);

                    foreach (var item1 in passwordProtectedNameFilePath)
                    {
                        // IndexOf plus one gives a 1-based position, so the second attachment is
                        // reported as number 2; a name listed twice is reported with its first
                        // position.
                        int index = customAttachmentsList.IndexOf(item1.Name) + 1;
                        messages.Add($"Cannot process as attachment number {index} is password protected.");
                        DeleteFile(item1.FilePath);
                    }

                    DeleteFile(attachmentFile);
                    return false;
                }

                pdfManipulator.ResizeToA4Format(attachmentFile);
                bool result = pdfManipulator.MergeDocuments(file, attachmentFile, addBlankPageToTarget: isAddBlankPage, addCustomAttachmentFlag: false);
                if (!result)
                {
                    DeleteFile(attachmentFile);
                    return false;
                }

                // The page count and size recorded are those of the resized attachment copy, not
                // of the merged target.
                var pageCountNew = pdfManipulator.GetPageCount(attachmentFile, out strMessage);

                // OrderNumber is the zero-based position among the attachments merged so far.
                processedAttachments.Add(new PostItemAttachmentModel
                {
                    FileName = item,
                    FileSizeInBytes = new FileInfo(attachmentFile).Length,
                    PageCount = pageCountNew,
                    OrderNumber = counter
                });
                counter++;
                DeleteFile(attachmentFile);
            }
            return true;
        }

        /// <summary>
        /// Failures are logged and swallowed so that cleanup never interrupts the caller.
        /// </summary>
        private void DeleteFile(string file)
        {
            try
            {
                File.Delete(file);
            }
            catch { logger.LogError("Cannot delete file: " + file); }
        }

        /// <summary>
        /// Get file from S3 bucket
        /// </summary>
        private string GetFile(string bucket, string attachmentName, string processingFolder)
        {
            // An empty name returns an empty path without touching the folder or the bucket.
            if (string.IsNullOrEmpty(attachmentName))
            {
                return string.Empty;
            }

            var s3CustomAttachmentsFolder = Path.Combine(processingFolder, "CustomAttachments");
            if (!Directory.Exists(s3CustomAttachmentsFolder))
            {
                Directory.CreateDirectory(s3CustomAttachmentsFolder);
            }

            // Create file name without get the original file name because it can cause if the original file name is too long.  
            var downloadedFileName = Guid.NewGuid().ToString() + "." + Path.GetExtension(attachmentName);
            var path = Path.Combine(s3CustomAttachmentsFolder, downloadedFileName);

            // The value returned by the storage manager is used as the download address handed to
            // WebClient.
            var url = s3StorageManager.GetFile(attachmentName, bucket);

            var retries = 0;
            // Up to three attempts with a one second pause between them; once they are used up the
            // error is logged and rethrown.
            while (retries < 3)
            {
                try
                {
                    using (var client = new WebClient())
                    {
                        client.DownloadFile(url, path);
                    }
                }
                catch (WebException e)
                {
                    retries++;
                    // Retry on any failed download status.
                    if (e.Status != WebExceptionStatus.Success && retries < 3)
                    {
                        Task.Delay(1000).Wait();
                        continue;
                    }

                    logger.LogError($"WebException during downloading file url: {url}. Attachment name: {attachmentName}", e);
                    throw;
                }
                catch (Exception e)
                {
                    logger.LogError($"Error downloading file url: {url}. Attachment name: {attachmentName}", e);
                    throw;
                }
                // Reached after a successful download, and ends the
                // retries.
                break;
            }

            return path;
        }
    }
}
