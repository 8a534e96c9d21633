using System;
using System.IO;
using System.Linq;

namespace ElnoLix.Utilities.Helper
{
    /// <summary>
    /// File-system helpers shared by the desktop app and the server side.
    /// </summary>
    public static partial class FileHelper
    {
        /// <summary>
        /// True while another handle keeps the file from being opened for exclusive access. A
        /// missing file is not in use.
        /// </summary>
        public static bool IsFileInUse(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }

            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// The path of a file or folder under the application's folder; a leading "~/" is dropped.
        /// </summary>
        public static string GetFilePath(string relativePath)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath.TrimStart('~', '/', '\\'));
        }

        /// <summary>
        /// A folder under the application's folder, created when missing.
        /// </summary>
        public static DirectoryInfo GetFolderPath(string relativePath)
        {
            return Directory.CreateDirectory(GetFilePath(relativePath));
        }

        /// <summary>
        /// The sub-folder <paramref name="name"/> of the upload root (e.g. "~/ProfileImages"), created when missing.
        /// </summary>
        public static DirectoryInfo GetUploadFolder(string name, string root)
        {
            return GetFolderPath(Path.Combine(root.TrimStart('~', '/', '\\'), name));
        }

        /// <summary>
        /// The stored name of an upload: the key, then the original file name.
        /// </summary>
        public static string GetUniqueFileName(string key, string fileName)
        {
            return key + "_" + Path.GetFileName(fileName);
        }

        /// <summary>
        /// The "~/"-rooted path of the file stored under <paramref name="key"/> in the folder, or null when there is none.
        /// </summary>
        public static string GetRelativeFilePath(string key, DirectoryInfo folder, string root)
        {
            var file = folder.Exists ? folder.GetFiles(key + "_*").FirstOrDefault() : null;
            return file == null ? null : root.TrimEnd('/') + "/" + folder.Name + "/" + file.Name;
        }

        /// <summary>
        /// Deletes the files stored under <paramref name="key"/> in the folder.
        /// </summary>
        public static void DeleteOldFile(string folder, string key)
        {
            if (!string.IsNullOrEmpty(key) && Directory.Exists(folder))
            {
                foreach (var file in Directory.GetFiles(folder, key + "_*"))
                {
                    File.Delete(file);
                }
            }
        }
    }
}
