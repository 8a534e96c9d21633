/*
 * Starts the PDF driver in one of two modes. With a second argument of "PostboxPrint™" it opens
 * the interactive CefSharp-based window. Otherwise it uploads the PDF named by the first argument
 * to the user's default postbox with no window, then ends the process. The headless path checks
 * the stored login in the shared Common.Identity, fetches postboxes and calls UploadFile. It
 * reports problems as tray balloons through TrayNotify, which always finishes by calling Exit to
 * kill the process. A named mutex and event let a later instance wake the first one, and a daily
 * timer prunes old log4net files.
 */
using log4net;
using Newtonsoft.Json;
using ElnoLix.CommonModels.Models;
using ElnoLix.CommonModels.Results;
using ElnoLix.Utilities.Enums;
using ElnoLix.Utilities.Logs;
using Elnolix.PdfDriver.Common;
using Elnolix.PdfDriver.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;

namespace Elnolix.PdfDriver
{
    public partial class App : Application
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(App));
        public string PdfPath { get; private set; }
        /// <summary>
        /// Ghost mode kills the process through Exit on every path except an empty path or a caught
        /// exception whose message contains "524", so the timer setup below is mostly reached in
        /// window mode.
        /// </summary>
        protected async override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Make sure we can use proxy
            IWebProxy proxy = WebRequest.GetSystemWebProxy();
            // Default credentials let the system proxy authenticate as the current Windows user,
            // and assigning DefaultWebProxy applies it to later WebRequest-based calls.
            proxy.Credentials = CredentialCache.DefaultCredentials;
            WebRequest.DefaultWebProxy = proxy;

            // Args is kept so the listener thread in IsInstanceRunning can replay OnStartup with
            // these same arguments.
            Args = e;
            // With no arguments PdfPath is empty, and ghost mode then returns at once.
            PdfPath = e.Args != null && e.Args.Length > 0 ? e.Args[0] : string.Empty;

            // Only an exact second argument of "PostboxPrint™" opens the window; a missing or
            // different second argument takes the headless upload path.
            if (e.Args != null && e.Args.Length > 1 && e.Args[1] == "PostboxPrint™")
            {
                ProcessPostboxPrint();
            }
            else
            {
                await ProcessPostboxPrintGhostMode();
            }

            // Check log files for removal every 24 hours
            System.Timers.Timer timer = new System.Timers.Timer(timerInterval);
            timer.Elapsed += (sender, args) => LogFilesCleanUp(sender, args);
            timer.Start();

            // Runs one cleanup immediately, because the timer's first Elapsed comes only after a
            // full interval.
            LogFilesCleanUp(null, EventArgs.Empty);
        }

        /// <summary>
        /// Headless flow: validate the stored login, pick the default postbox, upload PdfPath and
        /// end the process, reporting failures as tray balloons.
        /// </summary>
        private async Task ProcessPostboxPrintGhostMode()
        {
            if (string.IsNullOrWhiteSpace(PdfPath))
                return;

            LoginViewModel loginViewModel = new LoginViewModel(PdfPath);

            // Stored in the shared Common.Identity so the API calls below read the AccessToken
            // from there.
            Common.Identity.AutoLoginModel = loginViewModel.LoadAutoLoginModel();
            // Sign-in is required when there is no access token, or when the token has expired,
            // the provider is not Elnolix and auto login is off.
            if (string.IsNullOrWhiteSpace(Common.Identity.AutoLoginModel.AccessToken) || (Common.Identity.AutoLoginModel.ExpiryDate < DateTime.UtcNow && Common.Identity.AutoLoginModel.SSOProvider != SSOProvider.Elnolix && !Common.Identity.AutoLoginModel.AutoLogin))
            {
                TrayNotify("Login required", "You're not currently signed in to PostboxPrint™. Sign in and try again.");
                logger.Info($"Login required for path {PdfPath}.");
                // Exit kills the process, so a missing login never reaches the checks below.
                Exit(null, null);
            }

            // An expired token gets here only when the provider is Elnolix or auto login is on;
            // because of the && short-circuit, LoginIfTokenExists is tried only for expired
            // tokens, and a false result ends the run.
            if (Common.Identity.AutoLoginModel.ExpiryDate < DateTime.UtcNow && !await loginViewModel.LoginIfTokenExists())
            {
                TrayNotify("Login required", "Your session has expired. Please sign in to PostboxPrint™ and try again.");
                logger.Info($"Session expired for path {PdfPath}.");
                Exit(null, null);
            }

            // Declared outside the try so the catch can log which postbox was in use.
            string postboxId = string.Empty;
            string postboxName = string.Empty;
            try
            {
                // Get user postbox
                List<PostboxModel> postboxes = Common.APICaller.Call<List<PostboxModel>>("v2/Send/Postboxes", "GET", Common.Identity.AutoLoginModel.AccessToken, new Dictionary<string, string>()).Data;
                // Only the first postbox flagged IsDefault is used; any further defaults are
                // ignored.
                PostboxModel postbox = postboxes.FirstOrDefault(x => x.IsDefault);

                if (postbox == null)
                {
                    TrayNotify("Default Postbox required", "You don't have a default Postbox selected. You can select a default Postbox in ElnolixHUB");
                    logger.Info($"Default Postbox required for path {PdfPath}");
                }

                postboxId = postbox.Id;
                postboxName = postbox.Name;

                string error = string.Empty;
                // Success is judged by the error text rather than the returned bool, and an empty
                // error means the upload went through.
                UploadFile(PdfPath, Common.Identity.AutoLoginModel.AccessToken, postbox.Id, out error);
                if (!string.IsNullOrEmpty(error))
                {
                    TrayNotify("Item failed", error);
                    logger.Info($"Item failed. {error}");
                }

                Exit(null, null);
            }
            catch (Exception ex)
            {
                logger.Error($"Something went wrong. Filepath: {PdfPath}, PostboxId: {postboxId} PostboxName: {postboxName}", ex);
                // Exceptions whose message contains "524" are only logged; any other shows a
                // generic balloon, which itself ends the process.
                if (!ex.Message.Contains("524"))
                {
                    TrayNotify("Error", "Oops something went wrong and we couldn't print your file.");
                }
                return;
            }
        }

        /// <summary>
        /// Kill ends the process right after shutdown is requested, so callers cannot rely on any
        /// code after Exit running.
        /// </summary>
        private void Exit(object sender, EventArgs e)
        {
            Shutdown();
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Shows an error balloon, waits, then always ends the process; if another instance already
        /// owns the mutex, that instance is signalled and this one exits without a balloon.
        /// </summary>
        private void TrayNotify(string title, string message, int second = 5)
        {
            if (IsInstanceRunning())
            {
                Exit(null, null);
                return;
            }

            System.IO.Stream icon = GetResourceStream(new Uri("pack://application:,,,/Elnolix.PdfDriver;component/Resources/Home.ico")).Stream;
            NotifyIcon notifyIcon = new NotifyIcon()
            {
                Icon = new System.Drawing.Icon(icon),
                ContextMenu = new System.Windows.Forms.ContextMenu(new System.Windows.Forms.MenuItem[] {new System.Windows.Forms.MenuItem("Exit", new EventHandler(Exit))}),
                Visible = true,
                BalloonTipText = message,
                BalloonTipIcon = ToolTipIcon.Error,
                BalloonTipTitle = title
            };
            // Timeout is second × 3000 ms, so the default of 5 gives 15000 ms.
            notifyIcon.ShowBalloonTip(second * 3000);

            // Blocks the calling thread for 5 s so the balloon stays visible before the icon is
            // removed and the process killed.
            Thread.Sleep(5000);
            notifyIcon.Dispose();
            Exit(null, null);
        }

        /// <summary>
        /// The resolver must be attached before CefSharp is initialized, so that CefSharp
        /// assemblies can be found in the x86 folder.
        /// </summary>
        private void ProcessPostboxPrint()
        {
            AppDomain.CurrentDomain.AssemblyResolve += Resolver;

            InitializeCefSharp();

            MainWindow mainWindow = new MainWindow();

            var mainViewModel = new MainViewModel(PdfPath);
            mainWindow.DataContext = mainViewModel;

            mainWindow.Show();
            mainWindow.Activate();
            mainViewModel.Initialize();
        }

        /// <summary>
        /// Routes normal WPF exit through Exit so the process is killed as well.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            Exit(this, e);
        }

        /// <summary>
        /// NoInlining keeps CefSharp types out of the caller's JIT compilation, so they load only
        /// when this method runs, after Resolver is attached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitializeCefSharp()
        {
            CefSharp.Cef.Initialize(new CefSharp.Wpf.CefSettings(), performDependencyCheck: true, browserProcessHandler: null);
        }

        /// <summary>
        /// Handles only assembly names starting with "CefSharp"; returning null for any other lets
        /// normal resolution proceed.
        /// </summary>
        private static Assembly Resolver(object sender, ResolveEventArgs args)
        {
            if (args.Name.StartsWith("CefSharp"))
            {
                // A display name such as "CefSharp.Core, Version=…" is cut at the first comma,
                // giving "CefSharp.Core.dll".
                string assemblyName = args.Name.Split(new char[] { ',' }, 2)[0] + ".dll";
                string archSpecificPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "x86", assemblyName);

                // Null when the file is absent from the x86 subfolder of the application base.
                return File.Exists(archSpecificPath)
                           ? Assembly.LoadFile(archSpecificPath)
                           : null;
            }

            return null;
        }

        private System.Threading.Mutex Mutex;
        /// <summary>
        /// System-wide names: the mutex marks the first instance, and the event carries wake-up
        /// signals from later ones.
        /// </summary>
        private const string UniqueEventName = "{8400CD73-F27B-4818-ADD4-ECD254FDC068}";
        private const string UniqueMutexName = "{91EF047D-C9AB-4CD0-88C0-C477417272B7}";
        /// <summary>
        /// 86,400,000 ms = 24 × 60 × 60 × 1000.
        /// </summary>
        private const int timerInterval = 86400000;
        private System.Threading.EventWaitHandle EventWaitHandle;
        private StartupEventArgs Args;

        /// <summary>
        /// Returns false and starts listening when this process creates and owns the named mutex;
        /// otherwise it signals the owner through the event and returns true.
        /// </summary>
        private bool IsInstanceRunning()
        {
            Mutex = new Mutex(true, UniqueMutexName, out bool isOwned);
            // AutoReset, so each Set releases one WaitOne and the event then resets itself.
            EventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, UniqueEventName);

            if (isOwned)
            {
                // need to create a thread in which we will listen for other instance's signals.
                Thread thread = new Thread(() => {
                    // WaitOne blocks until another instance calls Set, and each signal replays
                    // OnStartup with this instance's stored Args on the UI thread.
                    while (EventWaitHandle.WaitOne())
                    {
                        Current.Dispatcher.BeginInvoke((Action)(() => OnStartup(Args)));
                    }
                })
                {
                    // A background thread, so the endless wait loop does not keep the process
                    // alive.
                    IsBackground = true
                };
                thread.Start();

                return false;
            }

            EventWaitHandle.Set();
            return true;
        }

        /// <summary>
        /// Reconfigures log4net, then passes the rolling appender's folder and a cutoff to CleanUp;
        /// with MaxSizeRollBackups = 10 the cutoff is midnight ten days before today.
        /// </summary>
        private void LogFilesCleanUp(object sender, EventArgs args)
        {
            try
            {
                log4net.Config.XmlConfigurator.Configure();

                var currentDateTime = DateTime.Now.Date;
                // Uses the first repository and its first appender whose type is exactly
                // RollingFileAppender, so subclasses are not matched.
                var appender = log4net.LogManager.GetAllRepositories().FirstOrDefault().GetAppenders().Where(x => x.GetType() == typeof(log4net.Appender.RollingFileAppender)).FirstOrDefault();

                if (appender != null)
                {
                    log4net.Appender.RollingFileAppender rollingFileAppender = appender as log4net.Appender.RollingFileAppender;
                    LogFileCleanupTask.CleanUp(Path.GetDirectoryName(rollingFileAppender.File), currentDateTime.AddDays(-1 * rollingFileAppender.MaxSizeRollBackups));
                }
            }
            catch(Exception ex)
            {
                // Errors are only logged, so a failed cleanup stops neither startup nor the timer.
                logger.Error("Something went wrong when trying to clean old log files.", ex);
            }
        }

        /// <summary>
        /// Posts the file as multipart form data and returns true on success; on failure it returns
        /// false, with a message in error taken from the response body where possible.
        /// </summary>
        public bool UploadFile(string filePath, string accessToken, string postboxId, out string error)
        {
            error = string.Empty;
            using (var httpClient = new HttpClient())
            {
                using (var uploadFileRequest = new MultipartFormDataContent())
                {
                    try
                    {
                        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                        // PostboxId and UploadMethod are sent only with a postbox id; without one,
                        // only the File part is posted.
                        if (!string.IsNullOrEmpty(postboxId))
                        {
                            uploadFileRequest.Add(new StringContent(postboxId), "PostboxId");
                            uploadFileRequest.Add(new StringContent(((int)UploadMethodTypes.PostboxPrint).ToString()), "UploadMethod");
                        }

                        // The file stream is owned by fileContent and is released when
                        // uploadFileRequest is disposed.
                        var fileContent = new StreamContent(File.OpenRead(filePath));
                        fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                        uploadFileRequest.Add(fileContent, "File", System.IO.Path.GetFileName(filePath));

                        string url = Common.Settings.ApiUrl + "v3/Send/DocumentAsync";
                        // Blocks on the async calls; HttpClient does not throw for error status
                        // codes, so those are handled by parsing the body below.
                        var response = httpClient.PostAsync(url, uploadFileRequest).GetAwaiter().GetResult();
                        var message = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        ApiCoreResultModel<UploadFileSuccessResponse> result = JsonConvert.DeserializeObject<ApiCoreResultModel<UploadFileSuccessResponse>>(message);

                        if (result?.Data == null)
                        {
                            // No Data object: take the server's message, else the status reason.
                            ErrorResponse errorResult = JsonConvert.DeserializeObject<ErrorResponse>(message);
                            error = result?.Messages?.FirstOrDefault() ?? errorResult?.Message;
                            if (string.IsNullOrEmpty(error))
                                error = response.ReasonPhrase;
                            logger.Error($"Filepath: {filePath}, PostboxId: {postboxId}.{error}");
                            return false;
                        }

                        if (!result.Data.Success)
                        {
                            // Data is present but Success is false, so the first server message
                            // becomes the error.
                            error = result.Messages.FirstOrDefault();
                            return false;
                        }
                    }
                    catch (WebException webException)
                    {
                        // Reads the failed response's body and prefers its Message over the
                        // exception text.
                        string postBoxApiMessage = new StreamReader(webException.Response.GetResponseStream()).ReadToEnd();
                        ErrorResponse errorResult = JsonConvert.DeserializeObject<ErrorResponse>(postBoxApiMessage);
                        error = string.IsNullOrEmpty(errorResult.Message) ? webException.Message : errorResult.Message;
                        logger.Error($"Filepath: {filePath}, PostboxId: {postboxId}.{error}");
                        return false;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure, such as an unreadable file or a network error,
                        // reports its exception message.
                        error = ex.Message;
                        logger.Error($"Something went wrong when trying to upload file. Filepath: {filePath}, PostboxId: {postboxId}.{error}");
                        return false;
                    }
                }
            }

            // Reached only when Data is present and Success is true.
            return true;
        }
    }
}
