/*
 * Wraps directory creation and file moves and deletes, reporting the outcome as a bool instead of
 * throwing. Move and delete poll the source every WaitSec milliseconds until FileHelper no longer
 * reports it in use, with no upper limit on the wait.
 */
using ElnoLix.Utilities;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Helper;
using System;
using System.IO;
using System.Threading;

namespace ElnoLix.BL.Managers.API
{
    public class FolderManager : BaseManager
    {
        private int WaitSec = 2000;

        public FolderManager()
        {
        }

        public bool CreateDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    // An existing directory is reported as false, the same as a failure, so
                    // callers cannot tell the two apart.
                    return false;
                }

                DirectoryInfo di = Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public bool MoveFile(string sourcePath, string destinationPath, out string error)
        {
            error = string.Empty;
            try
            {
                if (!File.Exists(sourcePath))
                {
                    return false;
                }

                // File.Copy without an overwrite flag throws when the destination exists; the
                // catch turns that into false and the source stays in place.
                File.Copy(sourcePath, destinationPath);
                while (FileHelper.IsFileInUse(sourcePath))
                {
                    Thread.Sleep(WaitSec);
                }
                File.Delete(sourcePath);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public bool DeleteFile(string path, out string error)
        {
            error = string.Empty;
            try
            {
                if (!File.Exists(path))
                {
                    return false;
                }

                while (FileHelper.IsFileInUse(path))
                {
                    Thread.Sleep(WaitSec);
                }

                File.Delete(path);
            }
            catch (Exception ex)
            {
                // Only DeleteFile passes the exception message back through error.
                error = ex.Message;
                return false;
            }

            return true;
        }
    }
}
