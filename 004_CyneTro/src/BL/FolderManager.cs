/*
 * Wraps System.IO and Windows shell calls for folders, files and desktop shortcuts. Most methods
 * catch exceptions, log them through logger, and report failure as a false return with a message
 * in an out error string. RemoveOldOriginalFiles, CreateProcessingFloder, and the shortcut and
 * open methods catch nothing, so their exceptions reach the caller. Before copying or deleting a
 * file, the file methods poll FileHelper.IsFileInUse and sleep WaitSec between checks. Shared
 * folder locations come from PathHelper, not from callers.
 */
using IWshRuntimeLibrary;

using ElnoLix.Utilities.Helper;

using CyneTro.Helper;

using System;
using System.IO;
using System.Reflection;
using System.Threading;

using Directory = System.IO.Directory;
using File = System.IO.File;

namespace CyneTro.BL
{
    /// <summary>
    /// All file and folder managing logics
    /// </summary>
    internal class FolderManager : BaseManager
    {
        public FolderManager()
            : base(typeof(FolderManager))
        {
        }

        /// <summary>
        /// Create a folder
        /// </summary>
        /// <param name="path"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool CreateFolder(string path, out string error)
        {
            error = string.Empty;
            try
            {
                // Unlike CreateRootUserFolder, an existing folder counts as failure here, so
                // callers can tell a fresh creation from a folder that was already there.
                if (Directory.Exists(path))
                {
                    error = "That path exists already.";
                    return false;
                }
                DirectoryInfo di = Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                error = string.Format($"The process failed for dir path {path}: {ex.Message}");
                logger.Error(error, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Idempotent: the root and its _Failed and _Originals subfolders are each made only when
        /// missing, so a second call on a complete tree does nothing and returns true. If creating
        /// a subfolder fails, the folders already made are kept, and the method returns false.
        /// </summary>
        public bool CreateRootUserFolder(string path, out string error)
        {
            error = string.Empty;
            try
            {
                if (!Directory.Exists(path))
                {
                    DirectoryInfo di = Directory.CreateDirectory(path);

                }

                string failedFolder = Path.Combine(path, "_Failed");
                if (!Directory.Exists(failedFolder))
                {
                    DirectoryInfo di = Directory.CreateDirectory(failedFolder);
                }

                string originalsFolder = Path.Combine(path, "_Originals");
                if (!Directory.Exists(originalsFolder))
                {
                    DirectoryInfo di = Directory.CreateDirectory(originalsFolder);
                }

            }
            catch (Exception ex)
            {
                error = string.Format($"The process failed for dir path {path}: {ex.Message}");
                logger.Error(error, ex);
                return false;
            }
            return true;
        }

        internal bool CreateDownloadFolder(out string folderPath)
        {
            // The path is assigned before the try, so the caller receives it even when creation
            // fails. The failure is only logged, since this method has no error string.
            folderPath = PathHelper.GetRootFloderPath("_Downloading");
            try
            {
                if (!Directory.Exists(folderPath))
                {
                    DirectoryInfo di = Directory.CreateDirectory(folderPath);

                }
            }
            catch (Exception ex)
            {
                logger.Error(string.Format($"The process failed for dir path {folderPath}: {ex.Message}"), ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rename folder name
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destinationPath"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool RenameFolder(string sourcePath, string destinationPath, out string error)
        {
            error = string.Empty;
            try
            {
                if (!Directory.Exists(sourcePath))
                {
                    error = "That directory doesnt exists.";
                    return false;
                }

                // Directory.Move throws when source and destination are the same path, so an
                // unchanged name is treated as success without touching the disk.
                if (sourcePath != destinationPath)
                    Directory.Move(sourcePath, destinationPath);

            }
            catch (Exception ex)
            {
                error = string.Format($"The process failed for source path {sourcePath} and destination path {destinationPath}: {ex.Message}");
                logger.Error(error, ex);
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
                    error = "That directory doesnt exists.";
                    return false;
                }

                // Blocks the calling thread until FileHelper.IsFileInUse reports the file free.
                // Nothing limits the number of waits.
                while (FileHelper.IsFileInUse(sourcePath))
                {
                    Thread.Sleep(WaitSec);
                }

                // The copy runs once the source is free, so a file still being written is not
                // copied in part. File.Copy without overwrite throws if the destination already
                // exists, and the source is then left in place.
                File.Copy(sourcePath, destinationPath);

                // The delete runs only after the copy succeeded. If the delete itself throws, both
                // copies remain and the method still returns false.
                File.Delete(sourcePath);
            }
            catch (Exception ex)
            {
                error = string.Format($"The process failed for source path {sourcePath} and destination path {destinationPath}: {ex.Message}");
                logger.Error(error, ex);
                return false;
            }
            return true;
        }
        public bool CopyFile(string sourcePath, string destinationPath, out string error)
        {
            error = string.Empty;
            try
            {
                if (!File.Exists(sourcePath))
                {
                    error = "That directory doesnt exists.";
                    return false;
                }

                // Same wait as in MoveFile, so the copy never starts while the file is reported in
                // use.
                while (FileHelper.IsFileInUse(sourcePath))
                {
                    Thread.Sleep(WaitSec);
                }


                // Without the overwrite flag, an existing destination makes File.Copy throw, which
                // ends up as a false return with the message in error.
                File.Copy(sourcePath, destinationPath);

            }
            catch (Exception ex)
            {
                error = string.Format($"The process failed for source path {sourcePath} and destination path {destinationPath}: {ex.Message}");
                logger.Error(error, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Delete Folder
        /// </summary>
        /// <param name="path"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool DeleteFolder(string path, out string error)
        {
            error = string.Empty;
            try
            {
                if (!Directory.Exists(path))
                {
                    error = "That directory doesnt exists.";
                    return false;
                }

                // The recursive flag removes all contents as well. Any file that cannot be removed
                // makes the call throw, and the method returns false, possibly after part of the
                // tree is gone.
                Directory.Delete(path, true);
            }
            catch (Exception ex)
            {
                error = string.Format($"The process failed for dir path {path}: {ex.Message}");
                logger.Error(error, ex);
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
                    error = "That directory doesnt exists.";
                    return false;
                }

                // Waits for the file to be free, because deleting a file held open by another
                // process would throw.
                while (FileHelper.IsFileInUse(path))
                {
                    Thread.Sleep(WaitSec);
                }

                File.Delete(path);
            }
            catch (Exception ex)
            {
                error = string.Format($"The process failed for dir path {path}: {ex.Message}");
                logger.Error(error, ex);
                return false;
            }
            return true;
        }

        #region Deskop

        /// <summary>
        /// Create a desktop shortcut that links to a folder
        /// </summary>
        /// <param name="path"></param>
        /// <param name="name"></param>
        public void CreateShortCutOfFolderOnDesktop(string path, string name)
        {
            string deskDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // This constant is parsed into a Guid and used as a COM class id. The resulting type
            // is instantiated and cast to IWshShell_Class, whose CreateShortcut builds the link.
            const string wshShortcutTypeGuid = "F935DC22-1CF0-11D0-ADB9-00C04FD58A0B";
            var shellType = Type.GetTypeFromCLSID(new Guid(wshShortcutTypeGuid));

            IWshShell_Class shell = (IWshShell_Class)Activator.CreateInstance(shellType);
            // The link file is placed directly on the desktop and named after the name argument;
            // for example, name "Reports" gives "Reports.lnk" in the desktop folder. The link is
            // written only when Save is called.
            IWshShortcut link = shell.CreateShortcut(deskDir + "\\" + name + ".lnk") as IWshShortcut;
            link.TargetPath = path;
            link.Save();
        }

        /// <summary>
        /// Create a desktop shortcut that links to an app path
        /// </summary>
        /// <param name="linkName"></param>
        public void AppShortcutToDesktop(string linkName)
        {
            string deskDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // Writes a plain-text internet shortcut instead of a .lnk, so no COM object is needed.
            // The StreamWriter constructor overwrites an existing file of the same name.
            using (StreamWriter writer = new StreamWriter(deskDir + "\\" + linkName + ".url"))
            {
                string app = Assembly.GetExecutingAssembly().Location;
                writer.WriteLine("[InternetShortcut]");
                writer.WriteLine("URL=file:///" + app);
                writer.WriteLine("IconIndex=0");
                string icon = app.Replace('\\', '/');
                writer.WriteLine("IconFile=" + icon);
                writer.Flush();
            }
        }
        #endregion

        #region Open Folder

        /// <summary>
        /// Directly open a folder
        /// </summary>
        /// <param name="path"></param>
        public void OpenFolder(string path)
        {
            // A missing folder is created first so there is something to open. The error from
            // CreateFolder is discarded, and Process.Start is still attempted if creation failed.
            if (!Directory.Exists(path))
            {
                string error = string.Empty;
                CreateFolder(path, out error);
            }

            System.Diagnostics.Process.Start(path);

        }

        #endregion

        /// <summary>
        /// Delete orgignal files that are old then 7 days.
        /// </summary>
        /// <param name="email"></param>
        public void RemoveOldOriginalFiles(string email)
        {

            // Only files directly in this folder are checked, because GetFiles is called without a
            // search option. A missing folder makes it throw, and the exception reaches the
            // caller.
            var folder = PathHelper.GetFloderPath(email, "_Originals");
            string[] files = Directory.GetFiles(folder);
            // The cutoff is local time seven days back. For a run at 10:00, a file created seven
            // days and one minute earlier is deleted, and one created six days and 23 hours
            // earlier is kept. CreationTime is also local, so the comparison is consistent.
            DateTime olderDate = DateTime.Now.AddDays(-7d);

            foreach (string file in files)
            {
                FileInfo fi = new FileInfo(file);
                if (fi.CreationTime < olderDate)
                {
                    fi.Delete();
                }
            }
        }

        /// <summary>
        /// Create a processing folder when an app starts
        /// </summary>
        public void CreateProcessingFloder()
        {
            string root = PathHelper.GetRootFloderPath("_Processing");

            // The hidden attribute is set only when the root is newly created; an existing root
            // keeps whatever attributes it already has.
            if (!Directory.Exists(root))
            {
                DirectoryInfo di = Directory.CreateDirectory(root);
                di.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
            }

            // The Factory subfolder is checked and created on every call, even when the root
            // already existed.
            string factoryFolder = PathHelper.GetFloderPath(root, "Factory");

            if (!Directory.Exists(factoryFolder))
                Directory.CreateDirectory(factoryFolder);
        }

        /// <summary>
        /// Delete all files under a path recursively
        /// </summary>
        /// <param name="path"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool DeleteUnEmptyDirectory(string path, out string error)
        {
            error = string.Empty;
            try
            {
                // Subdirectories are removed depth-first before their parent. For A containing B
                // containing C, C goes first, then B, then A. Each child's return value is
                // ignored, so a failed child does not stop the loop, and the child's message may
                // be left in error.
                foreach (string foldername in Directory.GetDirectories(path))
                {
                    DeleteUnEmptyDirectory(foldername, out error);
                }

                // By this point only the files of this level should remain. The recursive flag
                // still clears anything a child call left behind, and a failure here returns
                // false.
                Directory.Delete(path, true);
            }
            catch (Exception ex)
            {
                error = string.Format($"The process failed for dir path {path}: {ex.Message}");
                logger.Error(error, ex);
                return false;
            }
            return true;
        }

    }
}
