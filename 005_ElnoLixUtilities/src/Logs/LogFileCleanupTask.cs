/*
 * Deletes the top-level files in a log directory that were created before a cutoff and leaves
 * subdirectories alone.
 */
using System;
using System.IO;

namespace ElnoLix.Utilities.Logs
{
    public static class LogFileCleanupTask
    {
        public static void CleanUp(string logDirectory, DateTime date)
        {
            if (string.IsNullOrEmpty(logDirectory)) throw new ArgumentException("logDirectory is missing");

            var directory = new DirectoryInfo(logDirectory);
            if (!directory.Exists)
            {
                // A missing directory means there is nothing to clean, not an error.
                return;
            }
            
            var files = directory.GetFiles();

            if (files.Length == 0)
            {
                return;
            }

            foreach (var file in files)
            {
                // A file created exactly at the cutoff is kept. CreationTime is local time.
                if (file.CreationTime < date)
                {
                    file.Delete();
                }
            }
        }
    }
}
