/*
 * Windows Installer custom actions that prepare for install or removal: one closes running
 * application processes, and one empties a per-user data folder. Each entry point reads its input
 * from the session's CustomActionData, runs a private helper that returns 0 or 1, and maps 0 to
 * Success and anything else to Failure. Both entry points configure log4net before any logging,
 * and both turn an escaping exception into a logged Failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;
using log4net;
using log4net.Config;

namespace ElnoLix.CustomActions
{
    public class CustomActions
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(CustomActions));

        /// <summary>
        /// The keys of CustomActionData are the process names to close; their values are ignored.
        /// </summary>
        [CustomAction]
        public static ActionResult CloseWpfApp(Session session)
        {
            try
            {
                XmlConfigurator.Configure();
                var processExitCode = CloseWpfApp(session.CustomActionData.Keys.ToList());
                return processExitCode == 0 ? ActionResult.Success : ActionResult.Failure;
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                return ActionResult.Failure;
            }
        }

        [CustomAction]
        public static ActionResult ClearPostboxData(Session session)
        {
            try
            {
                XmlConfigurator.Configure();
                // Only the drive root of TARGETDIR is kept: TARGETDIR "D:\Apps\X" with
                // USERS_DIR_PATH "Users\Data" gives "D:\Users\Data". A missing key throws and ends
                // in Failure.
                var fullDirPath = $"{new DirectoryInfo(session.CustomActionData["TARGETDIR"]).Root}{session.CustomActionData["USERS_DIR_PATH"]}";
                var processExitCode = ClearPostboxData(fullDirPath);
                return processExitCode == 0 ? ActionResult.Success : ActionResult.Failure;
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                return ActionResult.Failure;
            }
        }

        /// <summary>
        /// Returns 1 at the first error, so later processes and app names are left untouched.
        /// </summary>
        private static int CloseWpfApp(List<string> appNames)
        {
            // Milliseconds each process is given to exit after its main window is asked to close.
            const int timeToWaitForExit = 3000;
            foreach (var appName in appNames)
            {
                try
                {
                    var processesByName = Process.GetProcessesByName(appName);
                    // A name with no running process only logs a warning and still counts as
                    // success.
                    if (processesByName.Length == 0)
                    {
                        logger.Warn($"No running process found. App: {appName}");
                    }

                    foreach (var process in processesByName)
                    {
                        try
                        {
                            process.CloseMainWindow();
                            // A process still running after the wait is killed; Kill is not
                            // awaited before "Closed" is logged.
                            var isProcessClosed = process.WaitForExit(timeToWaitForExit);
                            if (isProcessClosed == false)
                            {
                                logger.Warn($"Graceful close failed, killing process. {process.ProcessName}");
                                process.Kill();
                            }

                            logger.Info($"Closed process: {process.ProcessName}");
                        }
                        catch (Exception ex)
                        {
                            logger.Error($"Error closing process {process.ProcessName}: {ex.Message}");
                            return 1;
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error($"Unexpected error. App: {appName}: {ex.Message}");
                    return 1;
                }
            }

            return 0;
        }

        private static int ClearPostboxData(string directory)
        {
            try
            {
                var directoryInfo = new DirectoryInfo(directory);
                // A missing folder counts as success, since there is nothing to clear.
                if (directoryInfo.Exists == false)
                {
                    logger.Warn($"Directory does not exist: {directory}");
                    return 0;
                }

                var directories = directoryInfo.GetDirectories();
                foreach (var dirInfo in directories)
                {
                    // Only subfolders are removed, recursively; a folder named "Logs" in any
                    // letter case and files sitting directly in the folder are kept.
                    if (!dirInfo.Name.Equals("Logs", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            dirInfo.Delete(true);
                            logger.Info($"Deleted directory: {dirInfo.FullName}");
                        }
                        catch (Exception ex)
                        {
                            // One failed deletion is logged but does not change the result, and
                            // the loop goes on.
                            logger.Error($"Deleting {dirInfo.FullName} failed. {ex}");
                        }
                    }
                }

                logger.Info($"Files and folders were deleted successfully.");
            }
            catch (Exception ex)
            {
                logger.Error($"Something went wrong when trying to clear postbox data. {ex}");
                return 1;
            }

            return 0;
        }
    }
}
