/*
 * Manages stored files for the application on Amazon S3: uploads, downloads, copies, deletes,
 * listings and folder markers, all through one AmazonS3Client built in the constructor. The
 * constructor picks credentials from explicit arguments, a named profile or app settings, and most
 * public methods wrap SDK calls in retry or catch blocks that log through the "S3log" logger.
 * Failures are usually logged and turned into false, null or an empty list, though a few methods
 * let exceptions reach the caller. The archive and error-cleanup jobs read post items through the
 * inherited DbContext. For each expired item they delete its S3 object and write "--" into PDFId,
 * which marks the item as having no file and keeps it out of later queries.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.Runtime.CredentialManagement;
using Amazon.S3;
using Amazon.S3.IO;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.DL.Entities;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;

namespace ElnoLix.BL.Managers
{
    /// <summary>
    /// Every S3 call goes through the single amazonS3Client field, so the credentials and region
    /// chosen at construction apply to every method.
    /// </summary>
    public class S3StorageManager : BaseManager, IS3StorageManager
    {
        private AmazonS3Client amazonS3Client;
        private NLogLogger logger;
        private EmailManager emailManager;
        /// <summary>
        /// Field initializers run before the constructor body, so all of these settings are read
        /// when the instance is created.
        /// </summary>
        private readonly string amazonAccessKey = System.Configuration.ConfigurationManager.AppSettings["AmazonAccessKey"];
        private readonly string amazonSecretKey = System.Configuration.ConfigurationManager.AppSettings["AmazonSecretKey"];
        private readonly string smptEmail = System.Configuration.ConfigurationManager.AppSettings["smptEmail"];
        private readonly string supportEmail = System.Configuration.ConfigurationManager.AppSettings["supportEmail"];
        private readonly string amazonBucketNameError = System.Configuration.ConfigurationManager.AppSettings["AmazonBucketNameError"];
        private readonly string amazonSplitBucketName = System.Configuration.ConfigurationManager.AppSettings["AmazonSplitBucketName"];
        private readonly string AmazonMergeBucketName = System.Configuration.ConfigurationManager.AppSettings["AmazonMergeBucketName"];
        private readonly string amazonSplitFolderPrefix = "batch-id-";
        /// <summary>
        /// int.Parse throws during construction if this app setting is missing or is not a number,
        /// so the whole manager fails to build in that case.
        /// </summary>
        private readonly int SplitDocumentChunkSize = int.Parse(System.Configuration.ConfigurationManager.AppSettings["SplitDocumentChunkSize"]);
        private readonly string WhiteLabelDisplayName = System.Configuration.ConfigurationManager.AppSettings["WhiteLabelDisplayName"];
        private readonly string EnvironmentName = Environment.GetEnvironmentVariable("NETCORE_ENVIRONMENT");
        private readonly string SharedCredentialsFile = Environment.GetEnvironmentVariable("AWS_SHARED_CREDENTIALS_FILE");

        /// <summary>
        /// Credentials are chosen in this order: all three ad-hoc arguments with the given region,
        /// then the environment-specific shared profile in EU West 1, then the AmazonAccessKey and
        /// AmazonSecretKey app settings in EU West 1. If any ad-hoc argument is null or empty, all
        /// three are ignored.
        /// </summary>
        public S3StorageManager(string adHocAmazonAccessKey = null, string adHocAmazonSecretKey = null, string adHocRegion = null)
        {
            logger = new NLogLogger("S3log");
            emailManager = new EmailManager();

            var credentialsFile = new Amazon.Runtime.CredentialManagement.SharedCredentialsFile(SharedCredentialsFile);
            CredentialProfile elnoLixProfile;
            // The profile name carries the environment, so NETCORE_ENVIRONMENT "Staging" looks up
            // "elnolix_s3_profile_Staging". If the profile is missing, elnoLixProfile stays null
            // and the next source is tried.
            credentialsFile.TryGetProfile($"elnolix_s3_profile_{EnvironmentName}", out elnoLixProfile);
            // res stays null when the profile is missing or cannot be resolved into credentials,
            // which sends construction to the app-settings branch.
            AWSCredentials res = null;
            if (elnoLixProfile != null)
            {
                AWSCredentialsFactory.TryGetAWSCredentials(elnoLixProfile, credentialsFile, out res);
            }

            if (!string.IsNullOrEmpty(adHocAmazonAccessKey) && !string.IsNullOrEmpty(adHocAmazonSecretKey) && !string.IsNullOrEmpty(adHocRegion))
            {
                // RegionEndpoint.GetBySystemName expects a system name such as "eu-west-1", not a
                // display name.
                amazonS3Client = new AmazonS3Client(adHocAmazonAccessKey, adHocAmazonSecretKey, RegionEndpoint.GetBySystemName(adHocRegion));
            }
            else if (res != null)
            {
                amazonS3Client = new AmazonS3Client(res, RegionEndpoint.EUWest1);
            }
            else
            {
                amazonS3Client = new AmazonS3Client(amazonAccessKey, amazonSecretKey, RegionEndpoint.EUWest1);
            }
        }

        /// <summary>
        /// Asynchronous upload operation
        /// </summary>
        public async Task<bool> AsyncStore(string filePath, string fileName, string amazonBucketName)
        {
            try
            {
                logger.LogInfo("start upload " + fileName);
                var fileTransferUtility = new TransferUtility(amazonS3Client);

                var uploadRequest = new TransferUtilityUploadRequest
                {
                    FilePath = filePath,
                    BucketName = amazonBucketName,
                    Key = fileName,
                    ServerSideEncryptionMethod = ServerSideEncryptionMethod.AES256
                };

                await fileTransferUtility.UploadAsync(uploadRequest);

                logger.LogInfo("end upload " + fileName);
                return true;
            }
            catch (AmazonS3Exception s3Exception)
            {
                logger.LogError("end upload " + fileName + " with error AmazonS3Exception " + s3Exception.Message, s3Exception);
                return false;
            }
            catch (Exception e)
            {
                logger.LogError("end upload " + fileName + " with error Exception " + e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Blocking version of AsyncStore. UploadFile and UploadErrorFile build on it and take its
        /// false result to mean failure.
        /// </summary>
        public bool Store(string filePath, string fileName, string amazonBucketName)
        {
            try
            {
                logger.LogInfo("start upload " + fileName);
                var fileTransferUtility = new TransferUtility(amazonS3Client);
                var uploadRequest = new TransferUtilityUploadRequest
                {
                    FilePath = filePath,
                    BucketName = amazonBucketName,
                    Key = fileName,
                    ServerSideEncryptionMethod = ServerSideEncryptionMethod.AES256
                };
                fileTransferUtility.Upload(uploadRequest);
                logger.LogInfo("end upload " + fileName);
                return true;
            }
            catch (AmazonS3Exception s3Exception)
            {
                logger.LogError("end upload " + fileName + " with error AmazonS3Exception " + s3Exception.Message, s3Exception);
                return false;
            }
            catch (Exception e)
            {
                logger.LogError("end upload " + fileName + " with error Exception " + e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Each call returns a new TransferUtility that shares this manager's client and
        /// credentials.
        /// </summary>
        public TransferUtility GetTransferUtility()
        {
            return new TransferUtility(amazonS3Client);
        }

        /// <summary>
        /// Downloads through a pre-signed URL from GetFile rather than a direct SDK call. Returns
        /// false for an empty id, for an existing destination file (which is never overwritten) and
        /// when all three attempts fail with WebExceptions. Any other exception is logged and
        /// rethrown.
        /// </summary>
        public bool DownloadFile(string fileId, string amazonBucketName, string destinationPath)
        {
            if (string.IsNullOrEmpty(fileId))
                return false;

            var url = GetFile(fileId, amazonBucketName);
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    var directoryName = Path.GetDirectoryName(destinationPath);
                    // The parent directory is created first so that WebClient.DownloadFile does
                    // not fail on a missing folder.
                    if (!Directory.Exists(directoryName))
                    {
                        Directory.CreateDirectory(directoryName);
                    }

                    if (File.Exists(destinationPath))
                    {
                        return false;
                    }

                    using (var client = new WebClient())
                    {
                        client.DownloadFile(url, destinationPath);
                    }

                    return true;
                }
                catch (WebException wex)
                {
                    // A WebException whose status is not Success causes a one-second pause and
                    // another attempt. After three such failures the loop ends and the method
                    // returns false.
                    if (wex.Status != WebExceptionStatus.Success)
                    {
                        Task.Delay(1000).Wait();
                        continue;
                    }
                    logger.LogError("WebException during downloading file url: " + url + ". File ID: " + fileId, wex);
                    return false;
                }
                catch (Exception ex)
                {
                    logger.LogError("Error downloading file url: " + url + ". File ID: " + fileId, ex);
                    throw;
                }
            }
            return false;
        }

        /// <summary>
        /// Same retry rules as the file overload, except that it returns the object's bytes in
        /// memory and null where the other overload returns false.
        /// </summary>
        public byte[] DownloadFile(string fileId, string amazonBucketName)
        {
            if (string.IsNullOrEmpty(fileId))
                return null;

            var url = GetFile(fileId, amazonBucketName);
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    using (var client = new WebClient())
                    {
                        return client.DownloadData(url);
                    }
                }
                catch (WebException wex)
                {
                    if (wex.Status != WebExceptionStatus.Success)
                    {
                        Task.Delay(1000).Wait();
                        continue;
                    }
                    logger.LogError("WebException during downloading file url: " + url + ". File ID: " + fileId, wex);
                    return null;
                }
                catch (Exception ex)
                {
                    logger.LogError("Error downloading file url: " + url + ". File ID: " + fileId, ex);
                    throw;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a pre-signed GET URL that expires one hour after it is created, so callers must
        /// use it within that time. A WebException is retried up to three times with a one-second
        /// pause. In that case url stays null and null is returned.
        /// </summary>
        public string GetFile(string pdfId, string amazonBucketName)
        {
            var preRequest = new GetPreSignedUrlRequest
            {
                BucketName = amazonBucketName,
                Key = pdfId,
                Expires = DateTime.UtcNow.AddHours(1)
            };
            string url = null;
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    url = amazonS3Client.GetPreSignedURL(preRequest);
                    return url;
                }
                catch (WebException wex)
                {
                    if (wex.Status != WebExceptionStatus.Success)
                    {
                        Task.Delay(1000).Wait();
                        continue;
                    }
                    logger.LogError("WebException during getting the url", wex);
                    return url;
                }
                catch (Exception ex)
                {
                    logger.LogError("Error during getting the url", ex);
                    throw;
                }
            }

            return url;
        }

        /// <summary>
        /// S3 has no move operation, so this copies the object under the same key into the
        /// destination bucket and then deletes the source. DeleteFile logs and swallows its own S3
        /// errors, so this method can return true while the source object still exists.
        /// </summary>
        public bool MoveFile(string pdfId, string sourceBucketName, string destinationBucketName)
        {
            try
            {
                logger.LogInfo("start move " + pdfId);
                var request = new CopyObjectRequest();
                request.SourceKey = pdfId;
                request.SourceBucket = sourceBucketName;
                request.DestinationKey = pdfId;
                request.DestinationBucket = destinationBucketName;

                // Wait() wraps SDK failures in an AggregateException, which the last catch handles
                // rather than the Amazon-specific ones.
                amazonS3Client.CopyObjectAsync(request).Wait();
                DeleteFile(pdfId, sourceBucketName);

                logger.LogInfo("end move " + pdfId);
                return true;
            }
            catch (AmazonServiceException e)
            {
                logger.LogError("end move file " + pdfId + " with error " + e.Message);
                return false;
            }
            catch (AmazonClientException e)
            {
                logger.LogError("end move file " + pdfId + " with error " + e.Message);
                return false;
            }
            catch (Exception e)
            {
                logger.LogError("end move file " + pdfId + " with error", e);
                return false;
            }
        }

        /// <summary>
        /// Blocks on the SDK call. Only AmazonServiceException and AmazonClientException are caught
        /// and logged. Any other exception reaches the caller.
        /// </summary>
        public void DeleteFile(string pdfId, string amazonBucketName)
        {
            try
            {
                logger.LogInfo("start delete " + pdfId);
                var request = new DeleteObjectRequest();
                request.BucketName = amazonBucketName;
                request.Key = pdfId;

                var result = amazonS3Client.DeleteObjectAsync(request).GetAwaiter().GetResult();

                logger.LogInfo("end delete " + pdfId);
            }
            catch (AmazonServiceException e)
            {
                logger.LogError("end delete " + pdfId + " with error " + e.Message);
            }
            catch (AmazonClientException e)
            {
                logger.LogError("end delete " + pdfId + " with error " + e.Message);
            }
        }

        /// <summary>
        /// Downloads each item's PDF into downloadFolder under the name
        /// "&lt;UniqueNumberReference&gt;.pdf". If one item's download fails, that failure is
        /// logged and the loop moves on. Items with no usable PDFId trigger an email to support.
        /// The method returns false only when something outside the per-item download handling
        /// throws.
        /// </summary>
        public bool RetrieveFiles(IEnumerable<PostItem> listOfFilesTobeDownloaded, string amazonBucketName, string downloadFolder)
        {
            try
            {
                logger.LogInfo($"start RetrieveFiles");
                foreach (var file in listOfFilesTobeDownloaded)
                {
                    logger.LogInfo("start download " + file.PDFId);
                    var getObjectRequest = new GetObjectRequest { BucketName = amazonBucketName, Key = file.PDFId };
                    // An empty PDFId and the "--" marker both mean the item has no stored file, so
                    // nothing is fetched and support is notified instead.
                    if (string.IsNullOrEmpty(file.PDFId) || file.PDFId == "--")
                    {
                        var message = $"Missing PDFId for item with URN - {file.UniqueNumberReference}";
                        logger.LogError(message);

                        // Building the MailAddress objects happens outside the inner try. If the
                        // smptEmail or supportEmail setting is missing or malformed, the whole run
                        // ends through the outer catch and returns false.
                        var mail = new MailMessage();
                        mail.From = new MailAddress(smptEmail);
                        mail.To.Add(supportEmail);
                        mail.IsBodyHtml = true;
                        mail.Body = $"<!DOCTYPE html><html><head><meta name='viewport' content='width=device-width' /></head><body><div class='' style='padding: 15px;line-height: 24px;text-align: left;margin: 0;'><p>{message} <br /><br />{WhiteLabelDisplayName} Support Team</p></div></body></html>";
                        try
                        {
                            emailManager.Send(mail);
                        }
                        catch (Exception e)
                        {
                            logger.LogError($"couldn't send the e-mail: {e.Message}");
                        }

                    }
                    else
                    {
                        try
                        {
                            using (GetObjectResponse response = amazonS3Client.GetObjectAsync(getObjectRequest).Result)
                            {
                                var dest = Path.Combine(downloadFolder, file.UniqueNumberReference + ".pdf");
                                // A file that already exists is never overwritten. The second copy
                                // is written under a random GUID name, so it no longer matches the
                                // item's reference.
                                if (!File.Exists(dest))
                                {
                                    response.WriteResponseStreamToFileAsync(dest, false, System.Threading.CancellationToken.None).Wait();
                                }
                                else
                                {
                                    dest = Path.Combine(downloadFolder, Guid.NewGuid().ToString() + ".pdf");
                                    response.WriteResponseStreamToFileAsync(dest, false, System.Threading.CancellationToken.None).Wait();
                                }
                            }
                            logger.LogInfo("end download " + file.PDFId);
                        }
                        catch (Exception err)
                        {
                            logger.LogError("Error downlading file " + file.PDFId, err);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogError("end download with error " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lists keys under folder and returns them with the folder text removed. For example,
        /// folder "a/" and key "a/x.pdf" give "x.pdf". Replace removes every occurrence of folder
        /// inside the key, not just the leading one. A key equal to the folder itself becomes empty
        /// and is skipped.
        /// </summary>
        public List<string> GetFilesInBucket(string bucketName, string folder)
        {
            var listObjectRequest = new ListObjectsV2Request()
            {
                BucketName = bucketName,
                Prefix = folder
            };

            var objectsInBucket = new List<string>();

            try
            {
                // A single list call with no continuation token, so only the first page of results
                // is returned. Errors are logged and produce an empty or partial list.
                var listResponse = amazonS3Client.ListObjectsV2Async(listObjectRequest).Result;
                foreach (var item in listResponse.S3Objects)
                {
                    var name = item.Key.Replace(folder, "");
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        objectsInBucket.Add(name);
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogError($"Error getting files from bucket '{bucketName}'; prefix '{folder}'. ", e);
            }

            return objectsInBucket;
        }
        /// <summary>
        /// Same as the prefixed overload, but lists from the bucket root and returns full keys. It
        /// also reads only the first page of results.
        /// </summary>
        public List<string> GetFilesInBucket(string bucketName)
        {
            var listObjectRequest = new ListObjectsV2Request()
            {
                BucketName = bucketName
            };

            var objectsInBucket = new List<string>();

            try
            {
                var listResponse = amazonS3Client.ListObjectsV2Async(listObjectRequest).Result;
                foreach (var item in listResponse.S3Objects)
                {
                    var name = item.Key;
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        objectsInBucket.Add(name);
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogError($"Error getting files from bucket '{bucketName}'. ", e);
            }

            return objectsInBucket;
        }

        /// <summary>
        /// Uploads the stream's contents as key with AES256 encryption. There is no try block here,
        /// so upload errors reach the caller.
        /// </summary>
        public void TransferStream(MemoryStream stream, string bucketName, string key)
        {
            var transferUtility = new TransferUtility(amazonS3Client);

            var uploadRequest = new TransferUtilityUploadRequest
            {
                InputStream = stream,
                BucketName = bucketName,
                Key = key,
                ServerSideEncryptionMethod = ServerSideEncryptionMethod.AES256
            };

            transferUtility.Upload(uploadRequest);
        }

        /// <summary>
        /// Clears stored PDFs for finished items (Completed, Error or ExternalError) once they are
        /// older than their organization's package archive length, first in PostItems and then in
        /// ArchivedPostItems. The age test runs in the database through DbFunctions.AddDays.
        /// </summary>
        public void ArchiveOldFiles(string amazonBucketName, string amazonBucketNameError)
        {
            var x = DbContext.PostItems.Where(post => post.PDFId != "--" &&
                                                     (post.StatusId == (int)PostItem.ItemStatus.Completed ||
                                                     post.StatusId == (int)PostItem.ItemStatus.Error ||
                                                     post.StatusId == (int)PostItem.ItemStatus.ExternalError))
                .Where(item => DbFunctions.AddDays(item.CreatedDate, item.PostBatch.UserProfile.Organization.Package.PackageSpec.ArchiveLengthDays) < DateTime.UtcNow);


            // Processes the items in chunks of 1000. The query is lazy and excludes PDFId "--".
            // Once a chunk is bulk-updated with "--", running Take(1000) again fetches the next
            // unprocessed items. For example, 2500 matches give 2500 / 1000 + 1 = 3 cycles.
            int skip = 1000;
            int cyclesCount = x.Count() / skip + 1;
            for (int i = 0; i < cyclesCount; i++)
            {
                var entities = x.Take(skip);
                RemovePDFItems(entities, amazonBucketName, amazonBucketNameError);
                logger.LogInfo($"Archive Job - processed from PostItems chunk {i + 1} of total {cyclesCount}");
            }



            var y = DbContext.ArchivedPostItems.Where(post => post.PDFId != "--" &&
                                                              (post.StatusId == (int)PostItem.ItemStatus.Completed ||
                                                        post.StatusId == (int)PostItem.ItemStatus.Error ||
                                                        post.StatusId == (int)PostItem.ItemStatus.ExternalError))
                .Where(item => DbFunctions.AddDays(item.CreatedDate, item.ArchivedPostBatch.UserProfile.Organization.Package.PackageSpec.ArchiveLengthDays) < DateTime.UtcNow);

            cyclesCount = y.Count() / skip + 1;

            for (int i = 0; i < cyclesCount; i++)
            {
                var entities = y.Take(skip);
                RemovePDFItems(entities, amazonBucketName, amazonBucketNameError);
                logger.LogInfo($"Archive Job - processed from ArchivedPostItems chunk {i + 1} of total {cyclesCount}");
            }
        }

        /// <summary>
        /// Recreates an empty local folder for the batch under splitFolder, then downloads that
        /// batch's split objects into it and returns their local paths. Objects are listed under
        /// "batch-id-&lt;batchId&gt;/" in the split bucket, and at most SplitDocumentChunkSize keys
        /// are read per call. The batch id comes from the client, so it is checked to resolve
        /// inside splitFolder before anything is deleted or created.
        /// </summary>
        public IEnumerable<string> GetFilesInSplitDirectory(string splitFolder, string batchIdFromClient)
        {
            var directoryPath = Path.Combine(splitFolder, batchIdFromClient);
            if (!IsWithinFolder(splitFolder, directoryPath))
            {
                throw new ArgumentException("The batch id does not resolve to a folder inside the split folder.", nameof(batchIdFromClient));
            }
            // Any earlier contents of the batch folder are deleted recursively, so every call
            // starts from an empty folder.
            if (Directory.Exists(directoryPath))
            {
                Directory.Delete(directoryPath, true);
            }
            Directory.CreateDirectory(directoryPath);

            var prefix = amazonSplitFolderPrefix + batchIdFromClient + "/";

            var listObjectRequest = new ListObjectsV2Request()
            {
                BucketName = amazonSplitBucketName,
                Prefix = prefix,
                MaxKeys = SplitDocumentChunkSize
            };

            var pdfFiles = new List<string>();

            try
            {
                var listResponse = amazonS3Client.ListObjectsV2Async(listObjectRequest).Result;

                foreach (var item in listResponse.S3Objects)
                {
                    var name = item.Key.Replace(prefix, "");
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        continue;
                    }
                    // An object name containing ".." or a rooted path could resolve outside the
                    // batch folder. Such objects are skipped and logged rather than written.
                    if (!IsWithinFolder(directoryPath, Path.Combine(directoryPath, name)))
                    {
                        logger.LogError("Skipping split item outside the batch folder. Object key: " + item.Key);
                        continue;
                    }
                    using (GetObjectResponse response = amazonS3Client.GetObjectAsync(item.BucketName, item.Key).Result)
                    {

                        var dest = Path.Combine(directoryPath, name ?? "");
                        // The key-derived path is added to the list before the existence check. If
                        // a file already exists, the new download is written under a GUID name
                        // instead.
                        pdfFiles.Add(dest);
                        if (!File.Exists(dest))
                        {
                            response.WriteResponseStreamToFileAsync(dest, false, System.Threading.CancellationToken.None).Wait();
                        }
                        else
                        {
                            dest = Path.Combine(directoryPath, $"{Guid.NewGuid()}.pdf");
                            response.WriteResponseStreamToFileAsync(dest, false, System.Threading.CancellationToken.None).Wait();
                        }

                    }
                }
            }
            catch (Exception e)
            {
                logger.LogError("Error getting files from split folder. ", e);
            }

            // Distinct removes repeated paths that arise when two keys reduce to the same local
            // name.
            pdfFiles = pdfFiles.Distinct().ToList();
            return pdfFiles;
        }

        /// <summary>
        /// Both paths are made absolute, and the base gets exactly one trailing separator. This way
        /// "C:\split" accepts "C:\split\b1" but rejects "C:\split2\b1". An empty base is treated as
        /// the current directory. The comparison ignores case.
        /// </summary>
        private static bool IsWithinFolder(string baseFolder, string path)
        {
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Deletes only the single object whose key is "batch-id-&lt;batchId&gt;/". Any objects
        /// stored under that prefix are left in place, and errors are logged rather than thrown.
        /// </summary>
        public void DeleteSplitDirectory(string batchIdFromClient)
        {
            try
            {
                var dirName = amazonSplitFolderPrefix + batchIdFromClient + "/";

                logger.LogInfo($"Start deleting split folder. Bucket Name: {amazonSplitBucketName}. Object key: {dirName}");

                var deleteObject = new DeleteObjectRequest
                {
                    BucketName = amazonSplitBucketName,
                    Key = dirName
                };

                var result = amazonS3Client.DeleteObjectAsync(amazonSplitBucketName, dirName).Result;
            }
            catch (Exception e)
            {
                logger.LogError("Error deleting split folder. ", e);
            }
        }

        /// <summary>
        /// Deletes the object at "batch-id-&lt;batchId&gt;/&lt;pdfId&gt;" in the split bucket.
        /// Errors are logged and swallowed.
        /// </summary>
        public void DeleteSplitItem(string pdfId, string batchIdFromClient)
        {
            try
            {
                var url = amazonSplitFolderPrefix + batchIdFromClient + "/" + pdfId;
                logger.LogInfo("start delete " + url);

                var deleteObject = new DeleteObjectRequest
                {
                    BucketName = amazonSplitBucketName,
                    Key = url
                };

                var result = amazonS3Client.DeleteObjectAsync(deleteObject).Result;

                logger.LogInfo("end delete " + url);
            }
            catch (Exception e)
            {
                logger.LogError("Error deleting split item. Item ID: " + pdfId, e);
            }
        }

        /// <summary>
        /// Removes the S3 files of Error items created before midnight UTC, days days ago. For
        /// example, days = 7 keeps everything created since the start of the day one week earlier.
        /// Each processed item's PDFId becomes "--" and is saved in one SaveChanges call.
        /// </summary>
        public void DeleteOldErrorFiles(string amazonBucketName, int days)
        {
            List<PostItem> listOfErrorItems;
            var date = DateTime.UtcNow.AddDays(-days).Date;

            // Only the status and marker filters run in the database. The date filter runs in
            // memory on the loaded list.
            listOfErrorItems = DbContext.PostItems.Where(post => post.StatusId == (int)PostItem.ItemStatus.Error && post.PDFId != "--").ToList();
            listOfErrorItems = listOfErrorItems.Where(post => post.CreatedDate < date).ToList();

            foreach (var item in listOfErrorItems)
            {
                DeleteFile(item.PDFId, amazonBucketName);
                // PDFId is set to "--" even if DeleteFile logged a failure, because DeleteFile
                // does not report its result.
                item.PDFId = "--";
            }

            DbContext.SaveChanges(); // directly because it's not possible to use queryable in BulkContext.Update;
        }

        /// <summary>
        /// Renames by copying within the same bucket and then deleting the old key. If the copy
        /// throws, the delete is skipped and the source object stays. Only Amazon exceptions are
        /// caught here.
        /// </summary>
        public void RenameFile(string fromFileName, string toFileName, string bucketName)
        {
            try
            {
                logger.LogInfo("start renaming " + fromFileName);
                var request = new CopyObjectRequest();
                request.SourceKey = fromFileName;
                request.SourceBucket = bucketName;
                request.DestinationKey = toFileName;
                request.DestinationBucket = bucketName;

                var response = amazonS3Client.CopyObjectAsync(request).GetAwaiter().GetResult();
                DeleteFile(fromFileName, bucketName);

                logger.LogInfo("end renaming " + fromFileName);
            }
            catch (AmazonServiceException e)
            {
                logger.LogError("end renaming file " + fromFileName + " with error " + e.Message);
            }
            catch (AmazonClientException e)
            {
                logger.LogError("end renaming file " + fromFileName + " with error " + e.Message);
            }

        }

        /// <summary>
        /// Uploads the file to the configured error bucket under a new "&lt;guid&gt;.pdf" key and
        /// returns that key, or null if the upload failed. The local file is deleted only after a
        /// successful upload. A failed delete is logged and does not change the result.
        /// </summary>
        public string UploadErrorFile(string filePath)
        {
            var fileName = Guid.NewGuid().ToString() + ".pdf";
            var result = this.Store(filePath, fileName, amazonBucketNameError);

            if (!result)
            {
                return null;
            }
            else
            {
                try
                {
                    File.Delete(filePath);
                }
                catch
                {
                    logger.LogError("Can't delete the file " + filePath);
                }
                return fileName;
            }
        }

        /// <summary>
        /// Returns the stored key, or null on failure. With keepFileName the key is the file's own
        /// name. Otherwise it is a new GUID plus the lowercased extension, so ".PDF" gives
        /// "&lt;guid&gt;.pdf".
        /// </summary>
        public string UploadFile(string filePath, string bucketName, string extension = ".pdf", bool keepFileName = false)
        {
            string fileName = keepFileName ? Path.GetFileName(filePath) : Guid.NewGuid().ToString() + extension.ToLower();
            bool result = this.Store(filePath, fileName, bucketName);

            if (!result)
            {
                return null;
            }

            return fileName;
        }

        /// <summary>
        /// Uploads under a key chosen by the caller and passes Store's result straight through.
        /// </summary>
        public bool UploadFile(string filePath, string bucketName, string fileName)
        {
            bool result = this.Store(filePath, fileName, bucketName);

            if (!result)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Puts an empty object whose key ends in "/", which S3 tools show as a folder. The key is
        /// batchId + "/" with no "batch-id-" prefix added. Errors reach the caller wrapped by
        /// Wait().
        /// </summary>
        public void CreateSplitFolder(string batchId)
        {
            PutObjectRequest request = new PutObjectRequest()
            {
                BucketName = amazonSplitBucketName,
                Key = batchId + "/",
                ContentType = "binary/octet-stream",
                ContentBody = ""
            };
            amazonS3Client.PutObjectAsync(request).Wait();
        }

        /// <summary>
        /// Creates the merge bucket's folder marker "submission-&lt;id&gt;/" as an empty object,
        /// for example "submission-42/".
        /// </summary>
        public void CreateMergeSubmissionFolder(int submissionId)
        {
            PutObjectRequest request = new PutObjectRequest()
            {
                BucketName = AmazonMergeBucketName,
                Key = $"submission-{submissionId}/",
                ContentType = "binary/octet-stream",
                ContentBody = ""
            };
            amazonS3Client.PutObjectAsync(request).Wait();
        }

        /// <summary>
        /// Runs one chunk from ArchiveOldFiles. It checks the age again in memory, deletes the file
        /// from the error bucket for Error items and from the main bucket for the rest, and then
        /// writes "--" back with a bulk update. Enumerating postItems runs the database query, and
        /// BulkUpdate is given the same sequence.
        /// </summary>
        private void RemovePDFItems(IEnumerable<PostItem> postItems, string amazonBucketName, string amazonBucketNameError)
        {
            foreach (var post in postItems)
            {
                if ((post.CreatedDate.AddDays(post.PostItemPostBatch.UserProfile.Organization.Package.PackageSpec.ArchiveLengthDays)) < DateTime.UtcNow)
                {
                    if (post.StatusId == (int)PostItem.ItemStatus.Error)
                    {
                        DeleteFile(post.PDFId, amazonBucketNameError);
                    }
                    else
                    {
                        DeleteFile(post.PDFId, amazonBucketName);
                    }

                    post.PDFId = "--";
                }
            }

            logger.LogInfo("Before bulk update");
            DbContext.BulkUpdate(postItems);
            logger.LogInfo("After bulk update");
        }
        /// <summary>
        /// Same steps for archived items. The status codes are compared with the
        /// PostItem.ItemStatus values.
        /// </summary>
        private void RemovePDFItems(IEnumerable<ArchivedPostItem> postItems, string amazonBucketName, string amazonBucketNameError)
        {
            foreach (var post in postItems)
            {
                if ((post.CreatedDate.AddDays(post.PostItemPostBatch.UserProfile.Organization.Package.PackageSpec.ArchiveLengthDays)) < DateTime.UtcNow)
                {
                    if (post.StatusId == (int)PostItem.ItemStatus.Error)
                    {
                        DeleteFile(post.PDFId, amazonBucketNameError);
                    }
                    else
                    {
                        DeleteFile(post.PDFId, amazonBucketName);
                    }

                    post.PDFId = "--";
                }
            }

            logger.LogInfo("Before bulk update");
            DbContext.BulkUpdate(postItems);
            logger.LogInfo("After bulk update");
        }

        /// <summary>
        /// Asks S3 through S3FileInfo whether an object exists at the exact key in the bucket.
        /// </summary>
        public bool FileExists(string fileName, string bucketName)
        {
            var fileInfo = new S3FileInfo(amazonS3Client, bucketName, fileName);
            return fileInfo.Exists;
        }

        /// <summary>
        /// Blocks until the deletion completes; errors reach the caller.
        /// </summary>
        public void DeleteDirectory(string dirName, string bucketName)
        {
            // Lists every key under dirName page by page, using the continuation token until the
            // listing is no longer truncated.
            var listObjectsRequest = new ListObjectsV2Request
            {
                BucketName = bucketName,
                Prefix = dirName
            };

            var deleteObjectsRequest = new DeleteObjectsRequest
            {
                BucketName = bucketName
            };

            ListObjectsV2Response listObjectsResponse;
            do
            {
                listObjectsResponse = amazonS3Client.ListObjectsV2Async(listObjectsRequest).Result;
                foreach (var item in listObjectsResponse.S3Objects.OrderBy(x => x.Key))
                {
                    deleteObjectsRequest.AddKey(item.Key);
                    // DeleteObjects accepts at most 1000 keys per request. Each full batch is sent
                    // right away and the request is cleared for reuse.
                    if(deleteObjectsRequest.Objects.Count == 1000)
                    {
                        amazonS3Client.DeleteObjects(deleteObjectsRequest);
                        deleteObjectsRequest.Objects.Clear();
                    }
                }
                listObjectsRequest.ContinuationToken = listObjectsResponse.NextContinuationToken;
            } while (listObjectsResponse.IsTruncated);

            // Deletes the last partial batch. When the prefix has no objects, no delete request is
            // sent.
            if(deleteObjectsRequest.Objects.Count > 0)
            {
                logger.LogInfo($"Deleting multiple objects from bucket {bucketName} and prefix {dirName}. {deleteObjectsRequest.Objects.Count} files found.");
                amazonS3Client.DeleteObjectsAsync(deleteObjectsRequest).GetAwaiter().GetResult();
            }
        }
    }
}
