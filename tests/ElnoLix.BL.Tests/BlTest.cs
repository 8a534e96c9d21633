// Shared fixture of the BL tests. How to use it: derive the test class from BlTest. xunit makes one instance per test,
// and each gets
//   - a fresh SQLite database: Db is a context on it, and managers made in the test (new XManager()) use the same file;
//   - an empty S3: moto_server runs (with TLS) on a free 127.0.0.1 port for the whole run (AWS_ENDPOINT_URL points at it) and is
//     reset per test; Bucket(name) makes a bucket, Put / Keys write and list, S3 is a client;
//   - an empty FTP folder: Debian's pyftpdlib serves Root/ftp on a free 127.0.0.1 port (ftpPort) for the whole run, and
//     FtpFolder is the ftpFolder in it that transfer files go to;
//   - an empty mail folder that the SMTP sink (stubs/SmtpSink, on smptPort, its certificate trusted) writes to:
//     Mails() gives the stored messages;
//   - data helpers AddOrganisation / AddUser / AddPostbox / AddPostItem / AddConfiguration (saved at once, extra fields
//     through `set`; Save(entity) for any other);
//   - Execute(job, data) runs a Quartz job through its own Execute with a context whose merged job data is `data`.
// Settings are the host's (006_ElnoLixBL/host/App.config); SetAppSetting(key, value) changes one for the rest of the run.
// Tests run one at a time (the database folder is the AppDomain's DataDirectory).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using ElnoLix.BL.Workflows.Domain;
using ElnoLix.DL;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElnoLix.BL.Tests
{
    public abstract class BlTest : IDisposable
    {
        protected static readonly string Root = Path.Combine(Path.GetTempPath(), "elnolix-bl-tests-" + Guid.NewGuid().ToString("N"));
        protected static readonly string MailFolder = Path.Combine(Root, "mail");
        protected static readonly SmtpSink.SmtpSink Sink;
        private static readonly string Template = Path.Combine(Root, "template");
        protected static readonly string FtpFolder = Path.Combine(Root, "ftp", ConfigurationManager.AppSettings["ftpFolder"]);
        private static readonly Process Moto;
        private static readonly Process Ftp;
        private static readonly string MotoUrl;

        static BlTest()
        {
            // Under Mono, System.Web's first encoding call (HttpUtility, used by the mail and tracking managers) looks its
            // encoder up in the web configuration and swaps the process's config system, emptying appSettings: set it first.
            System.Web.Util.HttpEncoder.Current = new System.Web.Util.HttpEncoder();
            ClientConfiguration = ConfigSystemField.GetValue(null);
            Sink = new SmtpSink.SmtpSink(MailFolder);
            SetAppSetting("smptPort", Sink.Port.ToString());
            // moto_server runs with TLS (the SDK makes https presigned URLs whatever the endpoint): trust it and the sink.
            var sinkCertificate = Sink.Certificate.GetCertHashString();
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None
                || (sender as HttpWebRequest)?.RequestUri.IsLoopback == true || certificate?.GetCertHashString() == sinkCertificate;

            int port = FreePort();
            MotoUrl = "https://127.0.0.1:" + port;
            Moto = Start("moto_server", "-H 127.0.0.1 -s -p " + port);
            int ftpPort = FreePort();
            Directory.CreateDirectory(FtpFolder);
            SetAppSetting("ftpPort", ftpPort.ToString());
            Ftp = Start("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p {ftpPort} -w -d {Path.Combine(Root, "ftp")} -u {Setting("ftpUsername")} -P {Setting("ftpPassword")}");
            AppDomain.CurrentDomain.DomainUnload += (s, e) => Stop();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop();
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", MotoUrl);
            for (int i = 0; ; i++)
            {
                try { using (var client = new WebClient()) client.DownloadString(MotoUrl + "/moto-api/"); break; }
                catch (WebException) when (i < 150) { Thread.Sleep(200); }
            }
            for (int i = 0; ; i++)
            {
                try { new TcpClient("127.0.0.1", ftpPort).Close(); break; }
                catch (SocketException) when (i < 150) { Thread.Sleep(200); }
            }

            Directory.CreateDirectory(Template);
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xero-state.json")); // the Xero stand-in's state of an earlier run
            AppDomain.CurrentDomain.SetData("DataDirectory", Template);
            using (var db = new ElnoLixContext())
                db.Database.Initialize(true);
        }

        // Membership (billing report passwords) swaps the config system the same way: each test starts on the client one.
        private static readonly FieldInfo ConfigSystemField = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly object ClientConfiguration;

        protected BlTest()
        {
            ConfigSystemField.SetValue(null, ClientConfiguration);
            var folder = Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;
            File.Copy(Path.Combine(Template, "ElnoLix.db"), Path.Combine(folder, "ElnoLix.db"));
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
            using (var client = new WebClient())
                client.UploadString(MotoUrl + "/moto-api/reset", "");
            foreach (var file in Directory.GetFiles(MailFolder).Concat(Directory.GetFiles(FtpFolder)))
                File.Delete(file);
            Db = new ElnoLixContext();
        }

        protected ElnoLixContext Db { get; }

        protected static AmazonS3Client S3 => new AmazonS3Client(ConfigurationManager.AppSettings["AmazonAccessKey"], ConfigurationManager.AppSettings["AmazonSecretKey"], RegionEndpoint.EUWest1);

        public virtual void Dispose() => Db.Dispose();

        private static Process Start(string program, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private static void Stop()
        {
            foreach (var process in new[] { Moto, Ftp })
                try { if (process != null && !process.HasExited) process.Kill(); } catch (InvalidOperationException) { }
        }

        /// <summary>Changes an appSetting for the rest of the run (read by managers made after the call).</summary>
        public static void SetAppSetting(string key, string value)
        {
            var settings = ConfigurationManager.AppSettings;
            // Mono builds the collection anew from its cached Configuration on each read; .NET caches one read-only copy.
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
            if (system?.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(system) is System.Configuration.Configuration configuration)
            {
                configuration.AppSettings.Settings.Remove(key);
                configuration.AppSettings.Settings.Add(key, value);
                return;
            }
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
            settings[key] = value;
        }

        protected static string Setting(string key) => ConfigurationManager.AppSettings[key];

        /// <summary>Makes a bucket; a name of an appSetting (e.g. "AmazonBucketName") stands for the bucket it names.</summary>
        protected static string Bucket(string name)
        {
            name = Setting(name) ?? name;
            using (var s3 = S3)
                s3.PutBucketAsync(name).GetAwaiter().GetResult();
            return name;
        }

        protected static void Put(string bucket, string key, byte[] content)
        {
            using (var s3 = S3)
                s3.PutObjectAsync(new PutObjectRequest { BucketName = Setting(bucket) ?? bucket, Key = key, InputStream = new MemoryStream(content) }).GetAwaiter().GetResult();
        }

        protected static List<string> Keys(string bucket)
        {
            using (var s3 = S3)
                return s3.ListObjectsAsync(Setting(bucket) ?? bucket).GetAwaiter().GetResult().S3Objects.Select(o => o.Key).ToList();
        }

        /// <summary>The messages the SMTP sink stored, oldest first, as their raw text.</summary>
        /// <summary>A port on 127.0.0.1 that is free now.</summary>
        protected static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        protected static List<string> Mails() => Directory.GetFiles(MailFolder, "*.eml").OrderBy(f => f).Select(File.ReadAllText).ToList();

        protected T Save<T>(T entity, Action<T> set = null) where T : class
        {
            set?.Invoke(entity);
            Db.Set<T>().Add(entity);
            Db.SaveChanges();
            return entity;
        }

        protected Organization AddOrganisation(string accountNumber = "AC1", Action<Organization> set = null) =>
            Save(new Organization { Name = "Org " + accountNumber, AccountNumber = accountNumber, CreatedDate = DateTime.UtcNow }, set);

        protected UserProfile AddUser(Organization organization, string email = "ann@acme.test", Action<UserProfile> set = null) =>
            Save(new UserProfile { Id = Guid.NewGuid(), Email = email, FirstName = "Ann", LastName = "Lee", OrganizationId = organization.Id, CreatedDate = DateTime.UtcNow }, set);

        protected PostBox AddPostbox(UserProfile user, string name = "Inbox", Action<PostBox> set = null) =>
            Save(new PostBox { Id = Guid.NewGuid(), Name = name, UserProfileId = user.Id }, set);

        /// <summary>
        /// The platform's configuration row: its holidays half a year from today (a holiday recurs on its month and day), so
        /// only a weekend makes today and the days around it no working day; a document-integrity barcode zone.
        /// </summary>
        protected ElnoLix.DL.Entities.Configuration AddConfiguration(Action<ElnoLix.DL.Entities.Configuration> set = null)
        {
            var holiday = DateTime.UtcNow.Date.AddMonths(6);
            return Save(new ElnoLix.DL.Entities.Configuration
            {
                Holiday1 = holiday, Holiday2 = holiday, Holiday3 = holiday, Holiday4 = holiday, Holiday5 = holiday, Holiday6 = holiday, Holiday7 = holiday, Holiday8 = holiday,
                EarlyCutOffTime = new TimeSpan(12, 0, 0), MidCutOffTime = new TimeSpan(14, 0, 0), LateCutOffTime = new TimeSpan(16, 0, 0), VAT = 20,
                TNTMail = "tnt@carrier.test", CreatedDate = DateTime.UtcNow,
                DocumentIntegrityBarcodeConfig = new BarcodeConfiguration { BarcodeX = 10, BarcodeY = 10, BarcodeWidth = 100, BarcodeHeight = 40, CreatedDate = DateTime.UtcNow }
            }, set);
        }

        /// <summary>A post item in a batch of its own, posted by the user (first class, mono, simplex).</summary>
        protected PostItem AddPostItem(UserProfile user, PostStatusTypes status = PostStatusTypes.Posted, Action<PostItem> set = null, PostBox postbox = null) =>
            Save(new PostItem
            {
                UniqueNumberReference = Guid.NewGuid().ToString("N").Substring(0, 12), StatusId = (int)status, CreatedDate = DateTime.UtcNow,
                PostBatch = new PostBatch
                {
                    BatchIdFromClient = Guid.NewGuid(), PostedByUserProfileId = user.Id, PostBoxId = postbox?.Id, SubmittedDate = DateTime.UtcNow,
                    IsFirstClass = true, IsMono = true, IsSimplex = true
                }
            }, set);

        /// <summary>The rule types an administrator picks from: a DocumentRuleTypes row for each RuleTypes number and the PAF check's.</summary>
        protected void AddRuleTypes()
        {
            foreach (var (id, name) in Enum.GetValues(typeof(RuleTypes)).Cast<RuleTypes>().Select(t => ((int)t, t.ToString())).Append(((int)RuleType.PAFChecker, "PAF address check")))
                Db.Database.ExecuteSqlCommand("INSERT INTO DocumentRuleTypes (Id, Name, Enabled) VALUES (@p0, @p1, 1)", id, name);
        }

        /// <summary>Runs `action` with the process in the time zone `zone` (as TZ names it, e.g. "Etc/GMT-11" for UTC+11), then in its own again.</summary>
        protected static async Task InTimeZone(string zone, Func<Task> action)
        {
            var own = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
            try
            {
                await action();
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", own);
                TimeZoneInfo.ClearCachedData();
            }
        }

        /// <summary>Runs the job through its own Execute; `data` is the trigger's job data.</summary>
        protected static Task Execute(IJob job, IDictionary<string, object> data = null)
        {
            var detail = JobBuilder.Create(job.GetType()).Build();
            var trigger = (IOperableTrigger)TriggerBuilder.Create().UsingJobData(new JobDataMap(data ?? new Dictionary<string, object>())).StartNow().Build();
            var bundle = new TriggerFiredBundle(detail, trigger, null, false, DateTimeOffset.UtcNow, null, null, null);
            return job.Execute(new JobExecutionContextImpl(null, bundle, job));
        }
    }
}
