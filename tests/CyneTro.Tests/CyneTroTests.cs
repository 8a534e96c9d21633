using CyneTro.BL;
using CyneTro.MemoryCacheProviders;
using CyneTro.MemoryCacheProviders.Models;
using CyneTro.Messages;
using CyneTro.Models;
using CyneTro.Scheduler;
using CyneTro.Scheduler.Jobs;
using ElnoLix.CommonModels.Results;
using Newtonsoft.Json;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyneTro.Tests
{
    /// <summary>
    /// CyneTro's managers and jobs against the platform API stand-in, started per test on a free
    /// 127.0.0.1 port that postbox.ini (beside the entry assembly) hands to Setting.Server. The data
    /// directory is Mono's CommonApplicationData (/usr/share/Postbox): the tests use a user folder and
    /// a token.txt (USER, set in test.runsettings) of their own there.
    /// </summary>
    public class CyneTroTests : IDisposable
    {
        /// <summary>
        /// Empty entry point: the static constructor's ExecuteAssembly runs this Main when the host
        /// has no entry assembly, so it must exist and do nothing.
        /// </summary>
        public static void Main() { }

        /// <summary>
        /// The only user in the data.json that StartApi writes; Login and the wrong-password check
        /// sign in with these.
        /// </summary>
        const string Email = "cynetro.tests@example.test", Password = "Right-Pass1";
        static string Root => Path.Combine(Setting.DataDirectory, Email);
        /// <summary>
        /// token.txt is kept per OS user under LoginData, so the constructor deletes it before each
        /// test and SavedToken reads it back.
        /// </summary>
        static string TokenFile => Path.Combine(Setting.DataDirectory, "LoginData", Environment.UserName, "token.txt");
        static string UserFolder(string name) => Path.Combine(Root, name);

        /// <summary>
        /// A new temp folder for each test instance holds data.json, the API's uploads and files
        /// moved by the tests; Dispose deletes it.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "cynetro-tests-" + Guid.NewGuid().ToString("N"));
        PlatformApi.Server api;

        static CyneTroTests()
        {
            // Mono's test host has no entry assembly, which Setting needs to find postbox.ini.
            if (Assembly.GetEntryAssembly() == null)
                AppDomain.CurrentDomain.ExecuteAssembly(typeof(CyneTroTests).Assembly.Location);
            // The tray balloons are WinForms: give them a display of their own when there is none.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                // With -displayfd 1, Xvfb picks a free display number itself and writes it as one
                // line to its standard output, which the next line reads into DISPLAY.
                var xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
                Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
                // Kill is wrapped because Xvfb may already have ended by the time the domain
                // unloads or the process exits.
                EventHandler stop = (s, e) => { try { xvfb.Kill(); } catch (Exception) { } };
                AppDomain.CurrentDomain.DomainUnload += stop;
                AppDomain.CurrentDomain.ProcessExit += stop;
            }
            // Created only after DISPLAY is set; the tests read from this icon the balloon text
            // the program shows.
            Setting.TrayIcon = new NotifyIcon();
        }

        public CyneTroTests()
        {
            // The program keeps the signed-in user in statics, so each test starts signed out,
            // with no saved token, cached profile, post history or user folder left by the test
            // before.
            Directory.CreateDirectory(folder);
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
            File.Delete(Path.Combine(Setting.DataDirectory, "Data", "posthistory.txt"));
            File.Delete(TokenFile);
            Identity.CurrentUserId = Guid.Empty;
            Identity.Token = null;
            Identity.ExpiryDate = null;
            MemoryCacheProvider.Remove("User");
            // One-hour tokens by default; the token tests replace this server with one whose
            // tokens last one second.
            api = StartApi(3600);
        }

        public void Dispose()
        {
            api.Dispose();
            Directory.Delete(folder, true);
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
        }

        PlatformApi.Server StartApi(int tokenSeconds)
        {
            // Port 0 lets the OS pick a free loopback port; the probe is stopped again so the API
            // server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string data = Path.Combine(folder, "data.json");
            // Three postboxes: 11 "Letters" and 12 "Split" (split every 3 pages) are the two the
            // listing test expects, and 13 "Merge" (SplitType 4) must not appear in the list;
            // DeleteAfterXday 7 is the limit that DeleteJob's 8-day-old file exceeds.
            File.WriteAllText(data, "{ \"TokenLifetimeSeconds\": " + tokenSeconds + @", ""Configuration"": { ""DeleteAfterXday"": 7 },
              ""Users"": [ { ""Email"": """ + Email + @""", ""Password"": """ + Password + @""", ""FirstName"": ""Cy"", ""Postboxes"": [
                { ""Id"": ""11"", ""Name"": ""Letters"", ""SplitType"": 1, ""SideType"": 1, ""ColorType"": 1, ""DeliveryType"": 2 },
                { ""Id"": ""12"", ""Name"": ""Split"", ""SplitType"": 2, ""Page"": 3, ""SideType"": 2, ""ColorType"": 2, ""DeliveryType"": 1 },
                { ""Id"": ""13"", ""Name"": ""Merge"", ""SplitType"": 4 } ] } ] }");
            // Uploads are stored under folder/uploads/<postbox id>/, the path that Uploaded
            // builds.
            var server = new PlatformApi.Server(data, Path.Combine(folder, "uploads"), port);
            server.Start();
            // Rewritten on every start, so the port of a restarted API replaces the old one in
            // postbox.ini.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "postbox.ini"),
                $"<configuration><appSettings><add key=\"ApiUrl\" value=\"{server.Url}\" /></appSettings></configuration>");
            return server;
        }

        // Called off the test's synchronisation context, as the program's UI and Quartz threads call them.
        static T Run<T>(Func<Task<T>> call) => Task.Run(call).Result;
        static void Run(Func<Task> call) => Task.Run(call).Wait();
        static T Sync<T>(Func<T> call) => Task.Run(call).Result;

        /// <summary>
        /// AsyncLogin returns an empty string on success and a message otherwise; after a login
        /// with true, token.txt has AutoLogin set, as the first test checks.
        /// </summary>
        static void Login() => Assert.Equal("", Run(() => new LoginManager().AsyncLogin(Email, Password, true)));

        static List<WorkflowGridDataModel> Postboxes() => Sync(() => new WorkflowManager().GetListOfWorkflowsOfCurrentUser().ToList());

        static AutoLoginModel SavedToken() => JsonConvert.DeserializeObject<AutoLoginModel>(File.ReadAllText(TokenFile));

        string Uploaded(string postboxId, string name) => Path.Combine(folder, "uploads", postboxId, name);

        static void Until(Func<bool> done)
        {
            // Polls up to 150 times at 100 ms, about 15 seconds, then asserts once more so that a
            // timeout fails the test.
            for (int i = 0; i < 150 && !done(); i++) Thread.Sleep(100);
            Assert.True(done());
        }

        [Fact]
        public void SignIn_ChecksThePassword_AndMakesTheUserFolders()
        {
            var login = new LoginManager();
            Assert.Equal("Oops, check your email and password.", Run(() => login.AsyncLogin(Email, "wrong", true)));
            Assert.False(Identity.IsAuthenticated);

            Assert.Equal("", Run(() => login.AsyncLogin(Email, Password, true)));
            Assert.True(Identity.IsAuthenticated);
            Assert.Equal(Email, Identity.CurrentUserEmail);
            Assert.True(Directory.Exists(UserFolder("_Failed")) && Directory.Exists(UserFolder("_Originals")));
            Assert.True(SavedToken().AutoLogin);
        }

        [Fact]
        public void AutoLogin_RenewsTheSavedToken_AndDropsARejectedOne()
        {
            Login();
            var saved = SavedToken();
            // Clearing the id leaves only the saved token to sign the user back in.
            Identity.CurrentUserId = Guid.Empty;

            Assert.True(Run(() => new LoginManager().LoginIfTokenExists()));
            Assert.Equal(Email, Identity.CurrentUserEmail);
            Assert.NotEqual(saved.AccessToken, Identity.Token);

            // Its refresh token is spent now: a start with the old file is refused and the file removed.
            File.WriteAllText(TokenFile, JsonConvert.SerializeObject(saved));
            Assert.False(Run(() => new LoginManager().LoginIfTokenExists()));
            Assert.False(File.Exists(TokenFile));
        }

        [Fact]
        public void PostboxList_MirrorsThePostboxesAsFolders()
        {
            Login();
            // No postbox has this name, so the listing must delete the folder.
            Directory.CreateDirectory(UserFolder("Old box"));

            var list = Postboxes();

            Assert.Equal(new[] { "Letters", "Split" }, list.Select(w => w.Name));
            // The expected strings come from data.json: Letters (SplitType 1, SideType 1,
            // ColorType 1, DeliveryType 2) gives "(none)", "Single-sided, Black", "2nd Class";
            // Split (SplitType 2, Page 3, SideType and ColorType 2, DeliveryType 1) gives "3
            // Pages", "Double-sided, Colour", "1st Class".
            Assert.Equal(new[] { "(none)", "Single-sided, Black", "2nd Class" }, new[] { list[0].Split, list[0].Printed, list[0].Delivery });
            Assert.Equal(new[] { "3 Pages", "Double-sided, Colour", "1st Class" }, new[] { list[1].Split, list[1].Printed, list[1].Delivery });
            Assert.True(Directory.Exists(UserFolder("Letters")) && Directory.Exists(UserFolder("Split")));
            Assert.False(Directory.Exists(UserFolder("Old box")));
        }

        [Fact]
        public void WatchJob_UploadsADroppedPdf_AndFailsAnotherFileWithItsReason()
        {
            Login();
            // Listing first makes the postbox folders that the files are dropped into.
            Postboxes();
            File.WriteAllText(Path.Combine(UserFolder("Letters"), "notes.txt"), "not a pdf");
            Run(() => new WatchJob().Execute(null));
            Assert.Single(Directory.GetFiles(UserFolder("_Failed"), "notes-*.txt"));
            // The failed file is kept in _Failed under its base name plus a suffix, and the
            // balloon text is the fixed prefix followed by Errors.InvalidFileFormat.
            Assert.Equal("The file notes.txt has failed." + Errors.InvalidFileFormat, Setting.TrayIcon.BalloonTipText);

            File.WriteAllText(Path.Combine(UserFolder("Letters"), "letter.pdf"), "%PDF-1.4 letter");
            Run(() => new WatchJob().Execute(null));
            // Letters has id 11, so its upload lands under uploads/11 with "1-" before the name;
            // the original goes to _Originals and the watched folder is left empty.
            Assert.Equal("%PDF-1.4 letter", File.ReadAllText(Uploaded("11", "1-letter.pdf")));
            Assert.Single(Directory.GetFiles(UserFolder("_Originals"), "letter-*.pdf"));
            Assert.Empty(Directory.GetFiles(UserFolder("Letters")));

            // A file still being written is moved whole, once the writer lets it go.
            string partial = Path.Combine(UserFolder("Letters"), "partial.pdf"), moved = Path.Combine(folder, "partial.pdf");
            Task<bool> move;
            using (var writer = new FileStream(partial, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                writer.Write(new byte[] { 1 }, 0, 1);
                writer.Flush();
                // The writer shares read and write access, so MoveFile can open the file while
                // only one byte is written; the sleep keeps the writer open 1.5 s before it adds
                // the second byte and closes.
                move = Task.Run(() => new FolderManager().MoveFile(partial, moved, out _));
                Thread.Sleep(1500);
                writer.Write(new byte[] { 2 }, 0, 1);
            }
            Assert.True(move.Result);
            // Both bytes show that the move waited for the writer to finish instead of taking only
            // the first byte.
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(moved));
        }

        [Fact]
        public void WatchJob_FailsAFileOverThe100MBLimitOfAOneRecipientPostbox()
        {
            Login();
            Postboxes();
            // Exactly 100 MiB (104,857,600 bytes), set by SetLength without writing; the test
            // expects this size already to fail.
            using (var big = File.Create(Path.Combine(UserFolder("Letters"), "big.pdf"))) big.SetLength(100 * 1024 * 1024);

            Run(() => new WatchJob().Execute(null));

            Assert.Single(Directory.GetFiles(UserFolder("_Failed"), "big-*.pdf"));
            Assert.Equal("The file big.pdf has failed. Error: file over 100MB.", Setting.TrayIcon.BalloonTipText);
            // No uploads/11 folder means nothing of the file reached the API.
            Assert.False(Directory.Exists(Path.Combine(folder, "uploads", "11")));
        }

        [Fact]
        public void DeleteJob_RemovesFailedFilesOlderThanTheConfiguredDays()
        {
            Login();
            string old = Path.Combine(UserFolder("_Failed"), "old.pdf"), fresh = Path.Combine(UserFolder("_Failed"), "fresh.pdf");
            File.WriteAllText(old, "old");
            File.WriteAllText(fresh, "fresh");
            // Eight days back is past the 7 days of DeleteAfterXday; fresh keeps the current time.
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-8));

            Run(() => new DeleteJob().Execute(null));

            Assert.False(File.Exists(old));
            Assert.True(File.Exists(fresh));
        }

        [Fact]
        public void InterruptionHandlingJob_UploadsLeftBatches_AndArchivesStartedOnes()
        {
            Login();
            Postboxes();
            // The same file the constructor deletes, so only these two records are in the history.
            var history = new BinaryFileProvider<PostHistory>(Path.Combine(Setting.DataDirectory, "Data", "posthistory.txt"));
            // One batch whose upload has not started and should be uploaded, and one that has
            // started and should be archived to _Originals.
            foreach (var (name, started) in new[] { ("left.pdf", false), ("sent.pdf", true) })
            {
                var batch = Guid.NewGuid();
                Directory.CreateDirectory(Path.Combine(Setting.DataDirectory, "_Processing", batch.ToString()));
                File.WriteAllText(Path.Combine(Setting.DataDirectory, "_Processing", batch.ToString(), name), "%PDF-1.4 " + name);
                // The record's positional id (2) now stands for another postbox than the one it was made for.
                Run(() => history.AddAsync(new PostHistory { BatchId = batch, OriginalFileName = name, WorkflowId = 2, Workflow = new WorkflowGridDataModel { PostboxId = "11" }, IsUploadStarted = started }));
            }

            Run(() => new InterruptionHandlingJob().Execute(null));

            // Both outcomes are polled, for up to 15 s each, rather than checked once after
            // Execute returns.
            Until(() => File.Exists(Uploaded("11", "1-left.pdf")));
            Until(() => Directory.GetFiles(UserFolder("_Originals"), "sent-*.pdf").Length == 1);
        }

        [Fact]
        public void HeartbeatJob_PingsWithTheUsersToken()
        {
            Login();
            Run(() => new HeartbeatJob().Execute(null));
            Assert.Contains("GET v2/Configuration/Ping " + Email, api.Requests);
        }

        [Fact]
        public void TokenRefreshJob_RenewsAnExpiredToken()
        {
            // Replaced with a server whose tokens last one second; the 1.5 s sleep below outlasts
            // that.
            api.Dispose();
            api = StartApi(1);
            Login();
            string old = Identity.Token;
            Thread.Sleep(1500);

            Run(() => new TokenRefreshJob().Execute(null));

            Assert.NotEqual(old, Identity.Token);
            // The renewed token must reach token.txt and the cached "User" profile as well as
            // Identity.
            Assert.Equal(Identity.Token, SavedToken().AccessToken);
            Assert.Equal(Identity.Token, MemoryCacheProvider.Get<UserProfile>("User").AccessToken);
        }

        [Fact]
        public void ExpiredToken_IsRenewedBeforeACall_AndACallIsRefusedWhenRenewalFails()
        {
            api.Dispose();
            api = StartApi(1);
            Login();
            Thread.Sleep(1500);
            // The expired token is refreshed first (the API logs the RefreshToken call), and then
            // the call succeeds.
            Assert.True(Sync(() => new LoginManager().UpdateUserPermission(Identity.Token)));
            Assert.Contains("POST v2/Auth/RefreshToken ", api.Requests);

            // A server that never issued the refresh token refuses it.
            api.Dispose();
            // A fresh server built from new data, so it never issued the current refresh token.
            api = StartApi(1);
            Thread.Sleep(1500);
            // Sync's Result wraps the UnauthorizedAccessException in an AggregateException.
            Assert.IsType<UnauthorizedAccessException>(Assert.Throws<AggregateException>(() => Sync(() => new LoginManager().UpdateUserPermission(Identity.Token))).InnerException);
        }

        [Fact]
        public void DeleteLogsJob_RemovesLogFilesOlderThanTheKeptBackups()
        {
            string logs = Path.Combine(Setting.DataDirectory, "Logs", "CyneTro.Tests");
            Directory.CreateDirectory(logs);
            string old = Path.Combine(logs, "CyneTro.log.20200101"), recent = Path.Combine(logs, "CyneTro.log.recent");
            File.WriteAllText(old, "old");
            File.WriteAllText(recent, "recent");
            // The old log is 4 days old and the recent one keeps the current time; only the old
            // one must go.
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-4));

            Run(() => new DeleteLogsJob().Execute(null));

            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
        }

        [Fact]
        public void ScheduledJob_RegistersAndStartsTheSixJobs()
        {
            // Run is called off the test thread, as elsewhere; GetScheduler then returns the
            // scheduler Quartz already holds under the configured name, not a new one, so the
            // asserts see what Run registered.
            Task.Run(() => new ScheduledJob().Run()).Wait();
            IScheduler scheduler = new StdSchedulerFactory().GetScheduler().Result;
            try
            {
                Assert.True(scheduler.IsStarted);
                Assert.Equal(new[] { "DeleteJob", "DeleteLogsJob", "HeartbeatJob", "InterruptionHandlingJob", "TokenRefreshJob", "WatchJob" },
                    scheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup()).Result.Select(k => k.Name).OrderBy(n => n));
            }
            finally
            {
                // Shutdown(true) waits for running jobs, so no job keeps firing into later tests.
                scheduler.Shutdown(true).Wait();
            }
        }
    }
}
