/*
 * Hosts the CefSharp browser that shows the web PDF driver once the PDF is uploaded. When the
 * DataContext becomes a PdfDriverViewModel, its token and document URL are copied here. On the
 * first main-frame load end, the token, the API and Matrix URLs and a saved preference are written
 * into browser storage, and then the document URL is loaded. FrameLoadStart treats certain URL
 * endings as signals to shut down, sign out, or open a Matrix dashboard page. Settings come from
 * postbox.ini beside the entry assembly when it holds a non-blank value, and from the application
 * config otherwise.
 */
using CefSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elnolix.PdfDriver;
using Elnolix.PdfDriver.BL;
using Elnolix.PdfDriver.ViewModels;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Elnolix.PdfDriver.Models;

namespace Elnolix.PdfDriver.Views
{
    /// <summary>
    /// Interaction logic for PdfDriverView.xaml
    /// </summary>
    public partial class PdfDriverView : UserControl
    {
        private static readonly string ApiUrlKey = "ApiUrl";
        private static readonly string MatrixUrlKey = "MatrixUrl";

        private static readonly string CustomConfigurationFilename = "postbox.ini";
        /// <summary>
        /// Read as a .NET configuration file with an appSettings section, despite the .ini name,
        /// from the entry assembly's directory.
        /// </summary>
        private static readonly string CustomConfigurationFile = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), CustomConfigurationFilename);

        private readonly MicrosoftSSOManager mssoManager;
        public string Token { get; set; }

        public string DocumentReferencePath { get; set; }

        /// <summary>
        /// Per-user JSON file one level above the executing assembly's directory, under LoginData
        /// and the user name; the console handler writes it and the first page load reads it.
        /// </summary>
        public readonly string PreferencesFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"..\LoginData", Environment.UserName, "preferences.txt");

        /// <summary>
        /// Set once the window starts closing, so the reload done in MainWindow_Closing cannot open
        /// a dashboard page through FrameLoadStart.
        /// </summary>
        private bool isClosing = false;
        /// <summary>
        /// Makes the storage setup in FrameLoadEnd run once; the Load it starts raises FrameLoadEnd
        /// again, which then returns early.
        /// </summary>
        private bool tokenInitialized;

        public PdfDriverView()
        {
            InitializeComponent();
            Application.Current.MainWindow.ResizeMode = ResizeMode.CanResize; // Make the window resizable.
            DataContextChanged += PdfDriverView_DataContextChanged;
            Application.Current.MainWindow.Closing += MainWindow_Closing;

            mssoManager = new MicrosoftSSOManager();
        }

        /// <summary>
        /// Cancels this close request, reloads the page, waits 50 ms and then shuts the application
        /// down on the UI thread.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            isClosing = true;
            e.Cancel = true;
            PdfDriverWebView.GetMainFrame().Browser.Reload();
            System.Threading.Thread.Sleep(50);
            Dispatcher.Invoke(() =>
            {
                Application.Current.Shutdown();
            });
        }

        private void PdfDriverView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The cast is direct, so this view expects a PdfDriverViewModel or null as its
            // DataContext; any other type throws.
            if (DataContext != null)
            {
                var viewModel = (PdfDriverViewModel)(DataContext);
                if (viewModel != null)
                {
                    Token = viewModel.Token;
                    DocumentReferencePath = viewModel.DocumentPreferencesPath;
                }
            }
        }

        private void PdfDriverWebView_FrameLoadStart(object sender, FrameLoadStartEventArgs e)
        {
            // The checks are separate ifs on how the main frame's URL ends, not else-ifs; each
            // shutdown goes through Dispatcher.Invoke to reach the WPF UI thread.
            string url = e.Browser.MainFrame.Url;
            if (url.EndsWith("closewindow"))
            {
                Dispatcher.Invoke(() =>
                {
                    Application.Current.Shutdown();
                });
            }

            if (url.EndsWith("signout"))
            {
                // Sign-out ends the SSO session and then, only if the token file exists, replaces
                // it with AutoLoginModel.Empty, the same value written when a refresh fails.
                mssoManager.SignOut();
                Dispatcher.Invoke(() =>
                {
                    var dataContext = (PdfDriverViewModel)DataContext;
                    if (dataContext != null && File.Exists(dataContext.TokenFilePath))
                    {
                        // Clear Token in Autologin File
                        string json = JsonConvert.SerializeObject(ElnoLix.CommonModels.Results.AutoLoginModel.Empty);
                        File.WriteAllText(dataContext.TokenFilePath, json);
                    }
                    Application.Current.Shutdown();
                });
            }

            if (url.EndsWith("trackmyitems") && !isClosing)
            {
                var matrixUrl = GetAppSetting(MatrixUrlKey);
                matrixUrl = matrixUrl.TrimEnd();
                matrixUrl = matrixUrl.EndsWith("/") ? matrixUrl : matrixUrl + "/";
                Process.Start(matrixUrl + "dashboard/my-post");
                Dispatcher.Invoke(() =>
                {
                    Application.Current.Shutdown();
                });
            }

            if (url.EndsWith("trackdocumentsplit") && !isClosing)
            {
                var matrixUrl = GetAppSetting(MatrixUrlKey);
                matrixUrl = matrixUrl.TrimEnd();
                matrixUrl = matrixUrl.EndsWith("/") ? matrixUrl : matrixUrl + "/";
                Process.Start(matrixUrl + "dashboard/submissions");
                Dispatcher.Invoke(() =>
                {
                    Application.Current.Shutdown();
                });
            }
        }

        /// <summary>
        /// Runs only for the main frame and only while a token is known. The values are written
        /// into the storage of the page already in the main frame, before DocumentReferencePath is
        /// loaded: the token goes to localStorage jwtToken, and the two URLs go to sessionStorage.
        /// </summary>
        private void PdfDriverWebView_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            if (tokenInitialized)
            {
                return;
            }

            if (e.Frame.IsMain && !string.IsNullOrWhiteSpace(Token))
            {
                string script = "window.localStorage['jwtToken'] = '" + Token + "';";
                e.Frame.ExecuteJavaScriptAsync(script, "about:blank");

                string apiUrlScript = "window.sessionStorage['apiUrl'] = '" + GetAppSetting(ApiUrlKey) + "';";
                e.Frame.ExecuteJavaScriptAsync(apiUrlScript, "about:blank");

                string matrixUrlScript = "window.sessionStorage['matrixUrl'] = '" + GetAppSetting(MatrixUrlKey) + "';";
                e.Frame.ExecuteJavaScriptAsync(matrixUrlScript, "about:blank");

                // The saved preference is applied only when it is true; a missing file leaves
                // localStorage untouched.
                if (File.Exists(PreferencesFilePath))
                {
                    var json = File.ReadAllText(PreferencesFilePath);
                    var prefs = JsonConvert.DeserializeObject<UserPreferences>(json);
                    if (prefs.DisableRemoveAttachmentConfirmation)
                    {
                        string removeAttachmentConfirmationScript = "window.localStorage['disableAttachmentRemoveConfirmation'] = true;";
                        e.Frame.ExecuteJavaScriptAsync(removeAttachmentConfirmationScript, "about:blank");
                    }
                }

                // The flag is set before Load so that the load end of the document page returns at
                // the top.
                tokenInitialized = true;
                PdfDriverWebView.Load(DocumentReferencePath);
            }
        }

        private static bool IsValidUri(string uri)
        {
            if (!Uri.IsWellFormedUriString(uri, UriKind.Absolute))
                return false;
            if (!Uri.TryCreate(uri, UriKind.Absolute, out Uri tmp))
                return false;
            return tmp.Scheme == Uri.UriSchemeHttp || tmp.Scheme == Uri.UriSchemeHttps;
        }

        /// <summary>
        /// Opens postbox.ini as a mapped configuration file and returns the appSettings value for
        /// key, or null when the key is absent.
        /// </summary>
        private static string GetCustomConfiguration(string key)
        {
            var configFileMap = new ExeConfigurationFileMap();
            configFileMap.ExeConfigFilename = CustomConfigurationFile;
            var customConfig = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
            var appSettingsSection = customConfig.GetSection("appSettings") as AppSettingsSection;
            var keyVal = appSettingsSection.Settings[key];
            return keyVal?.Value;
        }

        /// <summary>
        /// postbox.ini wins when it exists and holds a non-blank value for key; a missing file or a
        /// blank value falls back to the application's appSettings.
        /// </summary>
        private static string GetAppSetting(string key)
        {
            if (File.Exists(CustomConfigurationFile))
            {
                // get configuration from ini
                var value = GetCustomConfiguration(key);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
            }
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// A console message equal to disableAttachmentRemoveConfirmation stores the preference:
        /// the folder and file are created if needed, then overwritten with JSON setting
        /// DisableRemoveAttachmentConfirmation to true. Other messages are ignored, and nothing
        /// here writes false.
        /// </summary>
        private void PdfDriverWebView_ConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            if (e.Message == "disableAttachmentRemoveConfirmation")
            {
                var preferencesFolder = Path.GetDirectoryName(PreferencesFilePath);
                if (!Directory.Exists(preferencesFolder))
                {
                    Directory.CreateDirectory(preferencesFolder);
                }

                if (!File.Exists(PreferencesFilePath))
                {
                    File.Create(PreferencesFilePath).Close();
                }

                var json = JsonConvert.SerializeObject(
                    new UserPreferences { DisableRemoveAttachmentConfirmation = true });
                File.WriteAllText(PreferencesFilePath, json);
            }
        }
    }
}
