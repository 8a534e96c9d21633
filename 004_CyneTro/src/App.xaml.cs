/*
 * Runs the tray-resident desktop client as a single instance. OnStartup sets the system proxy,
 * hands off to an already running copy if there is one, and may stop early to install an update.
 * Otherwise it restores a saved login or shows the login window, and starts the scheduled job and
 * the tray icon. A named mutex and event let later launches signal this process, which then brings
 * its window back. The update check in CheckForUpdate runs at startup and again whenever a window
 * is reopened, and it is skipped while Setting reports files in progress.
 */
using log4net;
using CyneTro.BL;
using CyneTro.Scheduler;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using ElnoLix.CommonModels;
using ElnoLix.CommonModels.Results;
using CyneTro.ViewModels;
using CyneTro.Views;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Forms.ContextMenu;
using MenuItem = System.Windows.Forms.MenuItem;
using MessageBox = System.Windows.MessageBox;

namespace CyneTro
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        LoginManager loginManager;
        readonly FolderManager fm = new FolderManager();
        readonly string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// The "autoupdate" app setting must hold "true" or "false", because Boolean.Parse throws
        /// on anything else while App is being constructed.
        /// </summary>
        readonly bool autoupdate = Boolean.Parse(ConfigurationManager.AppSettings["autoupdate"]);
        // Unique identification
        const string UniqueEventName = "{0372772D-631D-4453-BBE9-6F9355292A2A}";
        const string UniqueMutexName = "{D99EF72C-2776-43E6-ACEB-1244D89DE1D0}";
        private EventWaitHandle eventWaitHandle;
        private Mutex mutex;
        private static readonly ILog logger = LogManager.GetLogger(typeof(App));

        protected bool IsInstanceRunning()
        {
            // isOwned is true only for the process that created the named mutex, and that process
            // is treated as the first instance. Keeping the mutex and event in fields holds their
            // handles for the life of the app.
            mutex = new Mutex(true, UniqueMutexName, out bool isOwned);
            eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, UniqueEventName);

            // The first instance listens on an auto-reset event, so each Set from a later launch
            // wakes the loop once and the event resets by itself.
            if (isOwned)
            {
                // Spawn a thread which will be waiting for our event
                var thread = new Thread(
                    () =>
                    {
                        while (eventWaitHandle.WaitOne())
                        {
                            // WaitOne runs on a worker thread, so window work is marshalled to the
                            // UI dispatcher. The true flag tells ReloadWorkListWindow to restore
                            // an existing window rather than stack new ones.
                            Current.Dispatcher.BeginInvoke((Action)(() => ReloadWorkListWindow(true)));
                        }
                    });

                // The thread should be killed when main thread is killed
                thread.IsBackground = true;
                thread.Start();
                return false;
            }
            else
            {
                // A second launch only wakes the first instance and reports true, so OnStartup
                // shuts it down before any update check or login.
                eventWaitHandle.Set();
                return true;
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // The system proxy with the logged-on user's credentials becomes the default before
            // the first web request, which is the update check just below.
            var webProxy = WebRequest.GetSystemWebProxy();
            webProxy.Credentials = CredentialCache.DefaultCredentials;
            WebRequest.DefaultWebProxy = webProxy;

            if(IsInstanceRunning())
            {
                Current.Shutdown();
                return;
            }

            // A true result means an update download was started, so startup returns without
            // windows, scheduler or tray icon, and without calling base.OnStartup.
            if(CheckForUpdate())
            {
                return;
            }

            this.Dispatcher.UnhandledException += OnDispatcherUnhandledException;
            // Only the UI thread's culture is set here, which fixes date and number formats such
            // as day/month order for code running on it.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            loginManager = new LoginManager();
            if (Setting.InstalledMode)
            {
                // Entries in the AppDomain's "DataDirectory" slot are what |DataDirectory| in
                // connection strings resolves to, so this must run before any data access.
                AppDomain.CurrentDomain.SetData("DataDirectory", Setting.DataDirectory);
            }
            fm.CreateProcessingFloder();
            // AutoLogin is async void, so startup does not wait for the token check. The scheduled
            // job and tray icon are set up while login may still be pending.
            AutoLogin();
            var scheduledJob = new ScheduledJob();
            scheduledJob.Run();

            MakeNotifyIcon();

            base.OnStartup(e);
        }

        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            logger.Error("Unhandled exception.", e.Exception);

            string str =  e.Exception.Message;
            str += "\r\n Stack:" + e.Exception.StackTrace;
            MessageBox.Show("Unexpected error occurred. Please, restart the application and try again! If the problem persists contact Elnolix support." + Environment.NewLine + e.Exception.Message);
            // Marking the exception handled keeps the application running after the message box
            // instead of letting WPF terminate it.
            e.Handled = true;
        }

        private async void AutoLogin()
        {
            string error = string.Empty;
            // When a stored token logs in, the work list opens directly with a cleared error.
            // Otherwise the login window opens with the empty error string, so no error text is
            // set.
            var isLoggedIn = await loginManager.LoginIfTokenExists();
            if (isLoggedIn)
            {
                loginManager.CreateMyDocumentShortcut();
                var workListWindow = new WorkflowListView();
                var viewModelWorkList = new ViewModelWorkflowList();
                viewModelWorkList.Error = string.Empty;
                workListWindow.DataContext = viewModelWorkList;
                workListWindow.Show();
            }
            else
            {
                var loginWindow = new MainView(error);
                loginWindow.Show();
            }
        }

        /// <summary>
        /// externalCaller is true only when a second launch signalled this process. Every call
        /// re-runs the update check first, and a started update ends the call.
        /// </summary>
        void ReloadWorkListWindow(bool externalCaller = false)
        {
            if (CheckForUpdate())
            {
                return;
            }
            if (Identity.IsAuthenticated)
            {
                if (externalCaller)
                {
                    // For a signalled, logged-in user, only the first visible window is restored
                    // and no new work list is created. If none is visible, a fresh work list
                    // window is opened below.
                    foreach (Window win in Application.Current.Windows)
                    {
                        if (win.IsVisible)
                        {
                            win.WindowState = WindowState.Normal;
                            win.UpdateLayout();
                            return;
                        }
                    }
                }
                

                var workListWindow = new WorkflowListView();
                var viewModelWorkList = new ViewModelWorkflowList();
                workListWindow.DataContext = viewModelWorkList;
                workListWindow.Show();
            }
            else
            {
                if(!externalCaller)
                {
                    var loginWindow = new MainView();
                    loginWindow.Show();
                }
                else
                {
                    // This inner check always holds in this branch. A signalled, logged-out user
                    // gets every visible window restored but no new login window.
                    if (externalCaller)
                    {
                        foreach (Window win in Application.Current.Windows)
                        {
                            if (win.IsVisible)
                            {
                                win.WindowState = WindowState.Normal;
                                win.UpdateLayout();                                
                            }
                        }
                    }
                }
            }
        }

        void MakeNotifyIcon()
        {
            var iconStream = Application.GetResourceStream(new Uri("pack://application:,,,/CyneTro;component/Resources/Home.ico")).Stream;
            NotifyIcon notify = new NotifyIcon
            {
                Icon = new Icon(iconStream),
                ContextMenu = new ContextMenu(new[] { new MenuItem("Exit", Exit) }),
                Visible = true
            };

            Setting.TrayIcon = notify;

            // Double-click does nothing while any window is visible. Otherwise it reopens the work
            // list or login window and then tries to close the windows that are still hidden.
            Setting.TrayIcon.DoubleClick +=
                delegate (object sender, EventArgs args)
                {
                    try
                    {
                        foreach (Window win in Application.Current.Windows)
                        {
                            if (win.IsVisible)
                            {
                                return;
                            }
                        }
                        ReloadWorkListWindow();
                        if (Application.Current != null)
                        {
                            foreach (Window win in Application.Current.Windows)
                            {
                                if (!win.IsVisible)
                                {
                                    win.Close();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Can not open application window from tray icon.", ex);
                        MessageBox.Show(ex.Message);
                    }
                };
        }

        void Exit(object sender, EventArgs e)
        {
            // Exit is refused while an upload batch is in progress. Otherwise the identity is
            // cleared so IsAuthenticated turns false, and the tray icon is hidden before the
            // process shuts down and is killed.
            if (!Setting.IsAppProccessing)
            {
                Identity.CurrentUserEmail = string.Empty;
                Identity.CurrentUserId = Guid.Empty;
                Identity.Token = string.Empty;
                Identity.ExpiryDate = null;

                Setting.TrayIcon.Visible = false;
                Current.Shutdown();
#pragma warning disable S4048
                Process.GetCurrentProcess().Kill();
#pragma warning restore S4048

            }
            else
            {
                MessageBox.Show("Hold on! You've got files that are currently being uploaded for posting. We suggest only signing out once these have been sent.", "Postbox", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, System.Windows.MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        bool CheckForUpdate()
        {
            // The server is asked for its version only when auto-update is configured and no batch
            // is being processed. A true result needs a newer version, a created download folder
            // and a DownloadFile call that reports success.
            if (autoupdate && !Setting.IsAppProccessing)
            {
                var url = $"v2/Configuration/AppVersion";
                var result = APICaller.Call<AppVersionModel>(url, "GET", string.Empty, null, true);
                if (result.StatusCode == 200)
                {
                    if (IsNewerVersionAvailable(result.Data.Version))
                    {
                        var title = "Update Required";
                        var message = $"New version {result.Data.Version} available";
                        // A separate balloon icon announces the update and is passed to
                        // DownloadFile as its notifier. This icon is not the one stored in
                        // Setting.TrayIcon.
                        var notifier = TrayNotify(title, message);
                        if (fm.CreateDownloadFolder(out string outputPath) && APICaller.DownloadFile(result.Data.URL, outputPath, notifier, DownloadUpdateCallback))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        bool DownloadUpdateCallback(string file)
        {
            // The downloaded installer is started with "/passive", and then this process shuts
            // down and kills itself.
            Process.Start(file, "/passive");
            Current.Shutdown();
            Process.GetCurrentProcess().Kill();
            return true;
        }

        private bool IsNewerVersionAvailable(string serverVersion)
        {
            bool isNewer = false;
            var serverVersions = serverVersion.Split('.');
            var currentVersions = version.Split('.');
            for (int i = 0; i < serverVersions.Length; i++)
            {
                if (i >= currentVersions.Length)
                {
                    break;
                }
                if (int.TryParse(serverVersions[i], out int a) && int.TryParse(currentVersions[i], out int b))
                {
                    isNewer = a > b;
                    if (b > a)
                    {
                        return false;
                    }
                }
                if (isNewer)
                {
                    break;
                }
            }

            return isNewer;
        }

        /// <summary>
        /// The balloon tip shows for second × 1000 ms (5000 by default), and the icon is returned
        /// so the caller can keep using it.
        /// </summary>
        public NotifyIcon TrayNotify(string title, string message, int second = 5)
        {            
            var iconStream = Application.GetResourceStream(new Uri("pack://application:,,,/CyneTro;component/Resources/Home.ico")).Stream;
            var notify = new NotifyIcon
            {
                Icon = new Icon(iconStream),
                ContextMenu = new ContextMenu(new[] { new MenuItem("Exit", Exit) }),
                Visible = true
            };
            notify.BalloonTipText = message;
            notify.BalloonTipIcon = ToolTipIcon.Info;
            notify.BalloonTipTitle = title;

            notify.ShowBalloonTip(second * 1000);
            return notify;
        }
    }
}
