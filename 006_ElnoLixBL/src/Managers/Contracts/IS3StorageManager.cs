/*
 * Declares file operations on named buckets: uploading with an extension that defaults to .pdf and
 * an option to keep the file name, storing, getting, moving between buckets, downloading to a path
 * or as bytes, renaming, checking existence, and deleting either a file or a split item under a
 * client batch id.
 */
namespace ElnoLix.BL.Managers.Contracts
{
    public interface IS3StorageManager
    {
        string UploadFile(string filePath, string bucketName, string extension = ".pdf", bool keepFileName = false);

        string GetFile(string pdfId, string amazonBucketName);

        bool Store(string filePath, string fileName, string amazonBucketName);

        bool MoveFile(string pdfId, string sourceBucketName, string destinationBucketName);

        bool DownloadFile(string fileId, string amazonBucketName, string destinationPath);

        byte[] DownloadFile(string fileId, string amazonBucketName);

        void RenameFile(string fromFileName, string toFileName, string bucketName);

        bool FileExists(string fileName, string bucketName);

        void DeleteSplitItem(string pdfId, string batchIdFromClient);

        void DeleteFile(string pdfId, string bucketName);
    }
}
