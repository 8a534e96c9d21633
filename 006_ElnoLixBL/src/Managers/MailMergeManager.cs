/*
 * Prepares mail-merge runs. It counts the records in an XML or spreadsheet data file, stores that
 * count on the document submission and cuts the records into numbered intervals. It also fills
 * "{#Name#}" tokens in an Aspose.Words document with text, downloaded images or QR codes. An image
 * is looked up first as a local file in /tmp, named by a Guid made from an MD5 hash of its URL,
 * then in the merge S3 bucket under a per-submission prefix. Only then is it downloaded over HTTP,
 * checked by a HEAD request and a size-capped read, written locally and copied to S3. Failures are
 * raised as exceptions naming the placeholder, but S3 upload failures are only logged.
 */
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Model;
using ElnoLix.BL.Model.Contracts;
using ElnoLix.BL.Utilities;
using ElnoLix.DL.Entities;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Aspose.Cells;
using Aspose.Words.Replacing;
using IntRange = Aspose.Words.Range;


namespace ElnoLix.BL.Managers
{
    public class MailMergeManager : BaseManager
    {
        private readonly NLogLogger _logger;
        private readonly DocumentSubmissionManager _documentSubmissionManager;
        private readonly S3StorageManager _s3StorageManager;
        /// <summary>
        /// The same bucket is used when caching uploads and when looking images up, so cached
        /// images are found only in this bucket.
        /// </summary>
        private readonly string AmazonMergeBucketName = System.Configuration.ConfigurationManager
           .AppSettings["AmazonMergeBucketName"];
        /// <summary>
        /// Downloaded images are written here, and later lookups of the same URL reuse them before
        /// going to S3 or HTTP.
        /// </summary>
        private readonly string FileProcessingRootFolder = "/tmp/";
        /// <summary>
        /// The cap is checked twice, against the HEAD Content-Length and against the bytes actually
        /// read; 1.5 MB is 1,572,864 bytes.
        /// </summary>
        private readonly double MaxImageFileSizeMB = 1.5;
        /// <summary>
        /// The full Content-Type header text is compared with these entries, so a value carrying
        /// parameters does not match.
        /// </summary>
        private readonly HashSet<string> AllowedImageFormats = new HashSet<string> { "image/jpeg", "image/jpg", "image/png" };

        public MailMergeManager(DocumentSubmissionManager documentSubmissionManager, S3StorageManager s3StorageManager)
        {
            _logger = new NLogLogger("mail-merge-manager");
            _documentSubmissionManager = documentSubmissionManager;
            _s3StorageManager = s3StorageManager;
        }

        /// <summary>
        /// Intervals are 1-based and inclusive. The first always covers records 1 to 5, or 1 to the
        /// total when it is below 5, and the rest step by chunkSize. For example, 23 records with
        /// chunkSize 10 give 1–5, 6–15 and 16–23. chunkSize must be positive, or the loop never
        /// advances.
        /// </summary>
        public IEnumerable<Interval> SplitIntoChunks(int documentSubmissionId, string filePath, int chunkSize)
        {
            string extensia = Path.GetExtension(filePath);
            int totalSize;

            if (extensia == ".xml")
            {
                var document = new XmlDocument();
                document.Load(filePath);

                // For XML, each direct child of the root element counts as one record.
                totalSize = document.DocumentElement.ChildNodes.Count;
            }
            else
            {
                Workbook wb = new Workbook(filePath);
                // For other files, the count is the first worksheet's MaxDataRow.
                totalSize = wb.Worksheets[0].Cells.MaxDataRow;
            }

            // The total is saved on the submission before any intervals are built.
            var dSubmission = _documentSubmissionManager.GetById(documentSubmissionId);
            dSubmission.TotalItemsCount = totalSize;
            _documentSubmissionManager.Update(dSubmission);

            _logger.LogInfo($"Split file: {filePath}. Number of rows: {totalSize}.");

            var result = new List<Interval>();

            if (totalSize < 5)
            {
                result.Add(new Interval { Start = 1, End = totalSize });
            }
            else
            {
                result.Add(new Interval { Start = 1, End = 5 });
            }

            // The loop does not run for totals of 5 or fewer. The last interval is clipped to the
            // total.
            for (int index = 5; index < totalSize; index += chunkSize)
            {
                int start = index + 1;
                int end;

                if (index + chunkSize > totalSize)
                    end = totalSize;
                else
                    end = index + chunkSize;

                result.Add(new Interval { Start = start, End = end });
            }

            return result;
        }

        public string GetDocumentLibraryFile(int organisationId, string fileName)
        {
            var documentLibraryItem = DbContext.DocumentLibrary.FirstOrDefault(x => x.OrganisationId == organisationId && x.OriginalFilename == fileName);

            return documentLibraryItem?.S3Filename;
        }

        /// <summary>
        /// The placeholder's runtime type chooses the handler; any other type leaves the document
        /// unchanged.
        /// </summary>
        public void ReplacePlaceholder(IMergePlaceholder placeholder, Aspose.Words.Document wdoc, int documentSubmissionId)
        {
            if (placeholder is MergeTextPlaceholder)
            {
                ReplaceTextPlaceholder(placeholder as MergeTextPlaceholder, wdoc);
            }
            else if (placeholder is MergeImagePlaceholder)
            {
                ReplaceImagePlaceholder(placeholder as MergeImagePlaceholder, wdoc, documentSubmissionId);
            }
            else if (placeholder is MergeQRCodePlaceholder)
            {
                ReplaceQRCodePlaceholder(placeholder as MergeQRCodePlaceholder, wdoc);
            }
        }

        private void ReplaceTextPlaceholder(MergeTextPlaceholder placeholder, Aspose.Words.Document wdoc)
        {
            // A text placeholder with a null or empty value list fails outright rather than being
            // replaced with empty text.
            if (placeholder.Values == null || placeholder.Values.Count() < 1)
            {
                throw new System.Exception($"Replace failed for placeholder {placeholder.PlaceholderName}. Placeholder not found.");
            }

            // Multiple values are joined with Word line breaks, so they appear on separate lines
            // in one spot.
            var value = String.Join(Aspose.Words.ControlChar.LineBreak, placeholder.Values);

            try
            {
                // This builds the token form "{#Name#}" that every placeholder kind searches for.
                var searchText = $"{"{#"}{placeholder.PlaceholderName}{"#}"}";
                wdoc.Range.Replace(searchText, value, new FindReplaceOptions());
            }
            catch (System.Exception e)
            {
                string errorMsg = $"Replace failed for placeholder {placeholder.PlaceholderName}.";
                _logger.LogError(errorMsg, e);
                throw new System.Exception(errorMsg);
            }
        }

        private void ReplaceImagePlaceholder(MergeImagePlaceholder placeholder, Aspose.Words.Document wdoc, int documentSubmissionId)
        {
            // Only absolute http or https URLs are accepted. Anything else fails before any cache
            // lookup or download.
            var uri = TryGetValidUri(placeholder.ImageUrl);
            if (uri == null)
            {
                throw new System.Exception($"Replace failed for Image placeholder {placeholder.PlaceholderName}. Invalid image URL '{placeholder.ImageUrl}'.");
            }

            string localImagePath;
            try
            {
                // Cache or download errors are rethrown with the placeholder name added to their
                // message.
                localImagePath = DownloadImageAsync(uri, documentSubmissionId);
            }
            catch (System.Exception e)
            {
                throw new System.Exception($"Replace failed for Image placeholder {placeholder.PlaceholderName}. {e.Message}");
            }

            FindReplaceOptions replaceImageOptions = new FindReplaceOptions();
            // The replacement callback is built from the placeholder's width and height. The local
            // file path is passed as the replacement text.
            replaceImageOptions.ReplacingCallback = new ReplaceEvaluatorFindAndReplaceWithImage(placeholder.Width, placeholder.Height);

            try
            {
                var searchText = $"{"{#"}{placeholder.PlaceholderName}{"#}"}";
                wdoc.Range.Replace(searchText, localImagePath, replaceImageOptions);
            }
            catch (System.Exception e)
            {
                string errorMsg = $"Replace failed for Image placeholder {placeholder.PlaceholderName}.";
                _logger.LogError(errorMsg, e);
                throw new System.Exception(errorMsg);
            }
        }

        private void ReplaceQRCodePlaceholder(MergeQRCodePlaceholder placeholder, Aspose.Words.Document wdoc)
        {
            FindReplaceOptions replaceQROptions = new FindReplaceOptions();
            replaceQROptions.ReplacingCallback = new ReplaceEvaluatorFindAndReplaceWithQRCode(placeholder.QRCode, placeholder.Width, placeholder.Height);

            try
            {
                // Locking on the document serialises QR replacements among callers that share this
                // document object.
                lock (wdoc)
                {
                    var searchText = $"{"{#"}{placeholder.PlaceholderName}{"#}"}";
                    wdoc.Range.Replace(searchText, "", replaceQROptions);
                }
            }
            catch (System.Exception e)
            {
                string errorMsg = $"Replace failed for QR Code placeholder {placeholder.PlaceholderName}.";
                _logger.LogError(errorMsg, e);
                throw new System.Exception(errorMsg);
            }
        }

        private Uri TryGetValidUri(string uriName)
        {
            bool IsUrl = Uri.TryCreate(uriName, UriKind.Absolute, out Uri uriResult)
                && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);

            return IsUrl ? uriResult : null;
        }

        /// <summary>
        /// Cached copies are preferred; the call blocks until any download finishes.
        /// </summary>
        private string DownloadImageAsync(Uri uri, int documentSubmissionId)
        {
            var filePath = TryGetFileFromCache(uri, documentSubmissionId);
            if (!string.IsNullOrWhiteSpace(filePath))
            {
                return filePath;
            }

            return GetImageFromUri(uri, documentSubmissionId);
        }

        private string GetImageFromUri(Uri uri, int documentSubmissionId)
        {
            var client = new HttpClient();

            HttpResponseMessage headMessage;
            try
            {
                // A HEAD request comes first, so size and type are checked before the body is
                // fetched. Any failure here becomes a generic metadata error.
                headMessage = client.SendAsync(new HttpRequestMessage(HttpMethod.Head, uri)).Result;
            }
            catch 
            {
                throw new Exception($"Could not replace image from URL '{uri}'. Image metadata missing.");
            }

            var contentSizeInBytes = headMessage?.Content?.Headers?.ContentLength;
            if (contentSizeInBytes == null)
            {
                throw new Exception($"Could not replace image from URL '{uri}'. Image size metadata missing.");
            }

            // For example, a Content-Length of 2,097,152 bytes gives 2.00 MB, which exceeds the
            // 1.5 MB cap and throws.
            var contentSizeMB = contentSizeInBytes.Value / (1024 * 1024.0);
            if (contentSizeMB > MaxImageFileSizeMB)
            {
                throw new Exception($"Could not replace image from URL '{uri}'. Image larger than {MaxImageFileSizeMB} MB. Image is {contentSizeMB:F2} MB");
            }

            var contentType = headMessage?.Content?.Headers?.ContentType?.ToString();
            if (string.IsNullOrEmpty(contentType))
            {
                throw new Exception($"Could not replace image from URL '{uri}'. Could not get image type.");
            }
            if (!AllowedImageFormats.Contains(contentType))
            {
                throw new Exception($"Image format is not supported '{contentType}'.");
            }

            byte[] imageBytes;
            try
            {
                imageBytes = ReadImageBytes(client, uri);
            }
            catch (Exception ex)
            {
                throw new Exception($"Could not get image from URL '{uri}'. {ex.Message}");
            }

            // The file name depends only on the URL text, so the same URL maps to the same local
            // file and S3 key.
            var guidFromFileName = GetGuidFromString(uri.ToString());
            var tempFilePath = Path.Combine(FileProcessingRootFolder, $"{guidFromFileName}");
            try
            {
                File.WriteAllBytes(tempFilePath, imageBytes);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Could not save image from URL '{uri}' to path '{tempFilePath}'", ex);
                throw new Exception($"Could not get image from URL '{uri}'.");
            }

            var s3BucketKey = $"submission-{documentSubmissionId}/{guidFromFileName}";
            try
            {
                _logger.LogInfo($"Caching image file to S3: " + s3BucketKey);
                // An upload failure is logged and not rethrown; the local copy is still returned.
                _s3StorageManager.UploadFile(tempFilePath, AmazonMergeBucketName, s3BucketKey);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Could not cache image to S3. URL '{uri}'. From: '{tempFilePath}'. To: {s3BucketKey}", ex);
            }

            return tempFilePath;
        }

        private byte[] ReadImageBytes(HttpClient client, Uri uri)
        {
            // The limit here is 1,572,864 bytes. It guards against bodies larger than the HEAD
            // response reported.
            var maxBytes = (long)(MaxImageFileSizeMB * 1024 * 1024);
            // ResponseHeadersRead streams the body, so the limit is checked chunk by chunk instead
            // of after a full download. A non-success status throws here.
            using (var response = client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).Result)
            {
                response.EnsureSuccessStatusCode();
                using (var stream = response.Content.ReadAsStreamAsync().Result)
                using (var memory = new MemoryStream())
                {
                    var buffer = new byte[81920];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // The check runs before writing, so a body of exactly maxBytes is accepted
                        // but one byte more throws.
                        if (memory.Length + read > maxBytes)
                        {
                            throw new Exception($"Image larger than {MaxImageFileSizeMB} MB.");
                        }
                        memory.Write(buffer, 0, read);
                    }
                    return memory.ToArray();
                }
            }
        }

        /// <summary>
        /// Lookup order is the local file, then the S3 listing for this submission's prefix, then
        /// an S3 download into the same local path. Null means neither held the image.
        /// </summary>
        private string TryGetFileFromCache(Uri uri, int documentSubmissionId)
        {
            var guidFromFileName = GetGuidFromString(uri.ToString());
            var tempFilePath = Path.Combine(FileProcessingRootFolder, $"{guidFromFileName}");
            if (File.Exists(tempFilePath))
            {
                return tempFilePath;
            }

            // S3
            var relativePath = $"submission-{documentSubmissionId}";
            var filesInBucketNames = _s3StorageManager
                .GetFilesInBucket(AmazonMergeBucketName, $"submission-{documentSubmissionId}");

            // The listing must contain "/" followed by the hash name; without it no S3 download is
            // tried.
            if (!filesInBucketNames.Contains($"/{guidFromFileName}"))
            {
                return null;
            }

            var downloadFilePath = $"{relativePath}/{guidFromFileName}";

            var isFileInS3 = _s3StorageManager.DownloadFile(downloadFilePath, AmazonMergeBucketName, tempFilePath);
            if (!isFileInS3)
            {
                return null;
            }

            _logger.LogInfo($"Found image from S3: '{downloadFilePath}'");

            return tempFilePath;
        }

        /// <summary>
        /// MD5 yields exactly the 16 bytes a Guid needs, so equal strings always give the same
        /// Guid.
        /// </summary>
        private Guid GetGuidFromString(string str)
        {
            Guid retGuid;
            using (MD5 md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
                retGuid = new Guid(hash);
            }
            return retGuid;
        }
    }
}
