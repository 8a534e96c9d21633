/*
 * Drives PdfDriver's sign-in, token-renewal and upload paths against a local platform API server.
 * ApiFixture is created once for the test class. It seeds a JSON user store, starts the server on
 * a free loopback port and writes postbox.ini with the server's URL beside the entry assembly.
 * Each test's constructor writes the PDF to print, deletes the saved token file and resets
 * Identity.AutoLoginModel, so no sign-in carries over between tests. The tests then check password
 * errors, saving and renewal of tokens, reuse of an SSO token, clearing of a refused token, and a
 * silent postbox lookup made through reflection.
 */
using ElnoLix.CommonModels.Models;
using ElnoLix.CommonModels.Results;
using Elnolix.PdfDriver.BL;
using Elnolix.PdfDriver.Common;
using Elnolix.PdfDriver.ViewModels;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using Xunit;

namespace Elnolix.PdfDriver.Tests
{
    /// <summary>
    /// Starts the platform API stand-in on a free 127.0.0.1 port and points PdfDriver's settings at it
    /// through postbox.ini beside the entry assembly.
    /// </summary>
    public class ApiFixture : IDisposable
    {
        /// <summary>
        /// Public so tests can read the server's Requests log.
        /// </summary>
        public readonly PlatformApi.Server Server;
        /// <summary>
        /// A fresh GUID per fixture keeps data.json, uploads and the printed file apart from other
        /// runs.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "pdfdriver-tests-" + Guid.NewGuid().ToString("N"));

        private readonly string ini;

        public ApiFixture()
        {
            // Mono's test host runs tests in an AppDomain without an entry assembly, which Settings needs
            // to find postbox.ini: running this assembly's empty Main makes it the entry assembly.
            if (Assembly.GetEntryAssembly() == null)
                AppDomain.CurrentDomain.ExecuteAssembly(typeof(ApiFixture).Assembly.Location);
            // token.txt lies under the user's name: a name of its own keeps it apart from CyneTro's tests.
            Environment.SetEnvironmentVariable("USER", "pdfdriver-tests");
            // Must follow the ExecuteAssembly step, because GetEntryAssembly is null before it.
            ini = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "postbox.ini");
            Directory.CreateDirectory(Folder);
            // Port 0 lets the OS choose a free port; the listener is stopped at once so the server
            // can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // One user with a password and an SSO token; postbox 2 is flagged as the default that
            // the silent print test expects.
            File.WriteAllText(Path.Combine(Folder, "data.json"), @"{ ""Users"": [ { ""Email"": ""anna@example.test"", ""Password"": ""Secret-123"", ""SsoToken"": ""ms-token"",
              ""Postboxes"": [ { ""Id"": ""1"", ""Name"": ""Statements"" }, { ""Id"": ""2"", ""Name"": ""Invoices"", ""IsDefault"": true } ] } ] }");
            Server = new PlatformApi.Server(Path.Combine(Folder, "data.json"), Path.Combine(Folder, "uploads"), port);
            Server.Start();
            // Written after Start, because Server.Url is needed for ApiUrl.
            File.WriteAllText(ini,
                $"<configuration><appSettings><add key=\"ApiUrl\" value=\"{Server.Url}\" /></appSettings></configuration>");
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Folder, true);
            File.Delete(ini);
            // Removes the whole directory that holds the token file, not only the file.
            Directory.Delete(Path.GetDirectoryName(TokenManager.TokenFilePath), true);
        }
    }

    public class PdfDriverTests : IClassFixture<ApiFixture>
    {
        /// <summary>
        /// Runs when the fixture calls ExecuteAssembly; it has no body, so running it has no side
        /// effect.
        /// </summary>
        public static void Main() { }

        private readonly ApiFixture api;
        private readonly string pdf;

        public PdfDriverTests(ApiFixture api)
        {
            this.api = api;
            pdf = Path.Combine(api.Folder, "letter.pdf");
            // This exact text is what AssertUploaded later downloads back from the server.
            File.WriteAllText(pdf, "%PDF-1.4 letter");
            File.Delete(TokenManager.TokenFilePath);
            Identity.AutoLoginModel = AutoLoginModel.Empty;
        }

        /// <summary>
        /// Reads the file on each call, so checks see what was saved to disk rather than the
        /// in-memory model.
        /// </summary>
        private static AutoLoginModel SavedToken() => JsonConvert.DeserializeObject<AutoLoginModel>(File.ReadAllText(TokenManager.TokenFilePath));

        private LoginViewModel SignIn(string password)
        {
            var login = new LoginViewModel(pdf) { Email = "anna@example.test", Password = password };
            login.SignIn.Execute(null);
            return login;
        }

        /// <summary>The page address is the encoded ApiUrl + returned path, and it serves the printed file.</summary>
        private void AssertUploaded(LoginViewModel login)
        {
            // UploadedFileUrl is URL-encoded, so it is decoded before its prefix is compared.
            string address = HttpUtility.UrlDecode(login.UploadedFileUrl);
            Assert.StartsWith(Settings.ApiUrl + "v2/TemporaryFile/", address);
            Assert.Equal("%PDF-1.4 letter", new WebClient().DownloadString(address));
        }

        [Fact]
        public void SignIn_with_email_and_password_saves_the_token_and_uploads_the_printed_file()
        {
            // A wrong password shows the error and leaves no token file and no upload.
            var login = SignIn("wrong");
            Assert.Equal("Oops, check your email and password", login.Error);
            Assert.False(File.Exists(TokenManager.TokenFilePath));
            Assert.Null(login.UploadedFileUrl);

            // Retrying on the same view model shows that a failed attempt leaves it usable.
            login.Password = "Secret-123";
            login.SignIn.Execute(null);
            Assert.Equal(login.Token, SavedToken().AccessToken);
            // A password sign-in saves AutoLogin as true; the SSO test below expects false.
            Assert.True(SavedToken().AutoLogin);
            AssertUploaded(login);
        }

        [Fact]
        public void Start_with_an_expired_saved_token_renews_it_and_uploads()
        {
            var saved = SignIn("Secret-123");
            // Backdating the expiry by a minute and saving it makes the next start see an expired
            // token.
            Identity.AutoLoginModel.ExpiryDate = DateTime.UtcNow.AddMinutes(-1);
            TokenManager.SaveTokenModel(Identity.AutoLoginModel, true);

            var login = new LoginViewModel(pdf);
            // Initialize starts from the saved token alone: a new token that differs and expires
            // later must be written back.
            login.Initialize().Wait();
            Assert.NotEqual(saved.Token, login.Token);
            Assert.Equal(login.Token, SavedToken().AccessToken);
            Assert.True(SavedToken().ExpiryDate > DateTime.UtcNow);
            AssertUploaded(login);
        }

        /// <summary>
        /// Supplies the account that AuthenticationResult needs; only these three values are given.
        /// </summary>
        private class MicrosoftAccount : IAccount
        {
            public string Username => "anna@example.test";
            public string Environment => "login.microsoftonline.com";
            public AccountId HomeAccountId => new AccountId("anna", "anna", "common");
        }

        [Fact]
        public void Start_after_a_Microsoft_sign_in_reuses_the_saved_token_without_a_password()
        {
            // MicrosoftSSOManager as SSOLogin goes on once MSAL has signed the user in: the Microsoft token goes to
            // v2/Auth/LoginSSO and is saved (the Graph group lookup finds no cached account and sends no groups).
            var msal = new AuthenticationResult("ms-token", false, "anna", DateTimeOffset.UtcNow.AddHours(1), DateTimeOffset.UtcNow.AddHours(1), "common",
                new MicrosoftAccount(), null, new[] { "api" }, Guid.NewGuid(), "Bearer", null, null, null, null);
            try
            {
                // The method is non-public, so it is reached by reflection; its awaited result is
                // the token handed back.
                var signIn = typeof(MicrosoftSSOManager).GetMethod("SSOUseMSTokenToLogIn", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.Equal("ms-token", ((Task<string>)signIn.Invoke(new MicrosoftSSOManager(), new object[] { msal })).Result);
            }
            finally
            {
                // The flag is static, so it is reset even if the call fails, keeping later tests
                // from running as SSO sign-ins.
                MicrosoftSSOManager.IsMicrosoftLogin = false;
            }
            // The SSO path saves its token with AutoLogin false.
            Assert.False(SavedToken().AutoLogin);

            // Only the in-memory model is cleared, so Initialize must find the token on disk.
            Identity.AutoLoginModel = AutoLoginModel.Empty;
            var login = new LoginViewModel(pdf);
            login.Initialize().Wait();
            // The saved SSO token is used unchanged, with no password and no renewal.
            Assert.Equal("ms-token", login.Token);
            AssertUploaded(login);
        }

        [Fact]
        public void Start_with_a_token_the_server_refuses_clears_it_and_returns_to_the_login_screen()
        {
            // The expiry lies an hour ahead, so no renewal happens and the server rejects the
            // token outright.
            TokenManager.SaveTokenModel(new AutoLoginModel { AccessToken = "unknown", RefreshToken = "unknown", ExpiryDate = DateTime.UtcNow.AddHours(1), AutoLogin = true }, true);

            var login = new LoginViewModel(pdf);
            login.Initialize().Wait();
            Assert.True(login.AutoLoginFailed);
            Assert.Null(login.UploadedFileUrl);
            // The token file stays on disk, but its AccessToken is blanked.
            Assert.Equal(string.Empty, SavedToken().AccessToken);
        }

        [Fact]
        public void Silent_print_finds_the_default_postbox_renewing_the_expired_token_on_the_way()
        {
            string old = SignIn("Secret-123").Token;
            // The expiry changes only in memory; the file still holds the old expiry.
            Identity.AutoLoginModel.ExpiryDate = DateTime.UtcNow.AddMinutes(-1);

            // APICaller (internal) as App.ProcessPostboxPrintGhostMode asks for the postboxes before App.UploadFile (WPF) sends the file.
            var call = typeof(Settings).Assembly.GetType("Elnolix.PdfDriver.Common.APICaller").GetMethod("Call").MakeGenericMethod(typeof(List<PostboxModel>));
            // Call is static, so the target is null; the arguments are the path, the verb, the old
            // token and an empty dictionary.
            var postboxes = ((ApiCoreResultModel<List<PostboxModel>>)call.Invoke(null, new object[] { "v2/Send/Postboxes", "GET", old, new Dictionary<string, string>() })).Data;
            Assert.Equal("2", postboxes.First(x => x.IsDefault).Id);
            // The call renewed the expired token both in memory and on disk.
            Assert.NotEqual(old, Identity.AutoLoginModel.AccessToken);
            Assert.Equal(Identity.AutoLoginModel.AccessToken, SavedToken().AccessToken);
            // The server's log shows the postbox request came last and was made as the seeded
            // user.
            Assert.EndsWith("GET v2/Send/Postboxes anna@example.test", api.Server.Requests.Last());
        }
    }
}
