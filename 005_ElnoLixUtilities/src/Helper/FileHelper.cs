using System.IO;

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
    }
}
