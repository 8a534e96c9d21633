/*
 * Base for the manager classes. It gives each one a logger named after its derived type, plus
 * shared default page-zone coordinates and data file paths. Its helpers match customization keys
 * to a postbox and user, show tray balloons and message boxes, and test whether the server answers
 * a ping.
 */
using log4net;
using log4net.Config;
using System;
using System.Linq;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Net.Http.Headers;
using System.Net.Http;

namespace CyneTro.BL
{
    class BaseManager
    {
        protected readonly ILog logger;

        /// <summary>
        /// AddressFindZoneDistanceFromLeft and WhiteZoneLlx have no initializer and are not
        /// assigned in the constructor, so they hold 0.
        /// </summary>
        protected readonly float AddressFindZoneDistanceFromLeft;
        protected readonly float WhiteZoneLlx;
        protected readonly int WaitSec = 2000;

        protected readonly float AddressFindZoneDistanceFromTop = 42F;
        protected readonly float AddressFindZoneWidth = 94F;
        protected readonly float AddressFindZoneHeight = 52F;

        protected readonly float WhiteZoneLly = 575F;
        protected readonly float WhiteZoneUrx = 266F;
        protected readonly float WhiteZoneUry = 722F;

        protected readonly string WorkflowFilePath = Path.Combine(Setting.DataDirectory, "Data", "workflow.txt");
        protected readonly string PostHistoryFilePath = Path.Combine(Setting.DataDirectory, "Data", "posthistory.txt");
        private readonly DateTime LastConnectivityCheck = DateTime.MinValue;

        /// <summary>
        /// The type passed in names the logger, so log lines show the derived manager rather than
        /// BaseManager.
        /// </summary>
        protected BaseManager(Type type)
        {
            logger = LogManager.GetLogger(type);
        }

        public bool GetRelatedCustomizationKeys(string key, string name, string email)
        {
            string[] parts = key.Split('|');
            if (parts.Any() && parts.Length > 1 && parts[0].Trim().ToUpper() == name.ToUpper() && parts[1].Trim().ToUpper() == email.ToUpper())
            {
                return true;
            }
            return false;
        }

        public void TrayNotify(string title, string message, int second = 5)
        {
            Setting.TrayIcon.BalloonTipText = message;
            Setting.TrayIcon.BalloonTipIcon = ToolTipIcon.Info;
            Setting.TrayIcon.BalloonTipTitle = title;
            // ShowBalloonTip takes milliseconds, so the default second=5 passes 5000.
            Setting.TrayIcon.ShowBalloonTip(second * 1000);
        }

        public void ShowMessage(string message)
        {
            // Dispatcher.Invoke is synchronous, so a caller on any thread waits until the user
            // closes the box. DefaultDesktopOnly shows the box without an owner window.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                System.Windows.MessageBox.Show(message, "Postbox", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, System.Windows.MessageBoxOptions.DefaultDesktopOnly);
            }));

        }

        /// <summary>
        /// Returns true whenever GetAsync completes, whatever status code the server sends. Only an
        /// exception, such as no connection or an invalid Setting.Server, gives false. The call
        /// blocks the caller until the ping finishes.
        /// </summary>
        public bool CheckInternetConnection()
        {
            try
            {
                if (LastConnectivityCheck.AddSeconds(30) > DateTime.Now) return true;

                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(Setting.Server);
                    string token = " bearer " + Identity.Token;
                    client.DefaultRequestHeaders.Add("Authorization", token);
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    var s = client.GetAsync("v2/Configuration/Ping").ConfigureAwait(false).GetAwaiter().GetResult();
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Issue occured while checking InternetConnection", ex);
                return false;
            }
        }

      
    }
}
