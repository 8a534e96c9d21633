/*
 * Opens a SignalR hub connection using the hub URL, hub name and user name read from app settings.
 * It blocks until the connection has started, then registers an onConfigUpdate handler. That
 * handler passes job, trigger, group, hours and minutes to ConfigurationManager.ResheduleJob, with
 * quartz_jobs.xml as the file.
 */
using System.Data.Entity;
using Microsoft.AspNet.SignalR.Client;
using ElnoLix.Utilities;

namespace ElnoLix.BL.Managers
{
    public static class SignalRManager
    {
        private static readonly string hubDomain = System.Configuration.ConfigurationManager.AppSettings["HUBDomain"];
        private static readonly string hubName = System.Configuration.ConfigurationManager.AppSettings["HUBName"];
        private static readonly string hubUser = System.Configuration.ConfigurationManager.AppSettings["HUBUser"];

        public static void StartConnection()
        {
            var connection = new HubConnection(hubDomain);

            var hubClient = connection.CreateHubProxy(hubName);
            // The header has to be added before Start, because headers go out with the connection
            // request.
            connection.Headers.Add("user_email", hubUser);
            ConfigurationManager configurationManager = new ConfigurationManager();

            connection.Start().Wait();
            hubClient.On("onConfigUpdate", (string job, string trigger, string group, int hours, int minutes) => {
                configurationManager.ResheduleJob(job, trigger, group, hours, minutes, "quartz_jobs.xml");
            });
        }
    }
}
