// Stand-in for the platform's HTTP API that the desktop apps (CyneTro, PdfDriver) call.
// Start: mono PlatformApi.exe <data file> <uploads folder> [port]   (listens on http://127.0.0.1:<port>/, default 5080;
// point the apps' ApiUrl at that address).
//
// Data file (JSON):
//   TokenLifetimeSeconds  lifetime of each access token it issues (default 3600)
//   Users[]               Email, Password, FirstName, LastName, IsActive, OrganisationId, Id (Guid, made if absent),
//                         Permissions (UserPermissionModel fields), SsoToken (a bearer accepted by v2/Auth/LoginSSO
//                         in place of a Microsoft token), Postboxes[] (PostboxModel fields: Id, Name, SplitType, ...)
//   Configuration         ConfigurationModel fields (v2/Configuration)
//   AppVersion            AppVersionModel fields (v2/Configuration/AppVersion)
// Every JSON answer is an ApiCoreResultModel envelope whose StatusCode is also the HTTP status.
// Uploads to v3/Send/DocumentAsync land in <uploads>/<postbox id>/<submission id>-<file name>,
// uploads to v2/TemporaryFile in <uploads>/temp/<guid>/<file name>.
using ElnoLix.CommonModels.Models;
using ElnoLix.CommonModels.Results;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace PlatformApi
{
    /// <summary>
    /// Answers the desktop apps' HTTP calls for users loaded from a JSON file. Start opens an
    /// HttpListener, and its callback OnContext asks for the next request before handling the
    /// current one. Handle looks up the bearer token, records the request, then routes on method
    /// and lowercased path. The login, refresh and SSO routes put tokens into two in-memory
    /// dictionaries, which Authenticate checks with expiry on later calls, and a refresh token is
    /// removed once used. The other routes need that user, and uploads are cut out of multipart
    /// bodies and written under the uploads folder.
    /// </summary>
    public class UserData
    {
        public Guid Id { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool IsActive { get; set; } = true;
        public int OrganisationId { get; set; }
        public string SsoToken { get; set; }
        public UserPermissionModel Permissions { get; set; } = new UserPermissionModel { IsActive = true };
        public List<PostboxModel> Postboxes { get; set; } = new List<PostboxModel>();
    }

    public class PlatformData
    {
        public int TokenLifetimeSeconds { get; set; } = 3600;
        public List<UserData> Users { get; set; } = new List<UserData>();
        public ConfigurationModel Configuration { get; set; } = new ConfigurationModel();
        public AppVersionModel AppVersion { get; set; } = new AppVersionModel { Version = "0.0.0.0", URL = "" };
    }

    public class Server : IDisposable
    {
        private readonly PlatformData data;
        private readonly string uploads;
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, Tuple<UserData, DateTime>> accessTokens = new ConcurrentDictionary<string, Tuple<UserData, DateTime>>();
        private readonly ConcurrentDictionary<string, UserData> refreshTokens = new ConcurrentDictionary<string, UserData>();
        private int lastSubmissionId;

        /// <summary>"METHOD path user" of each request handled, in order.</summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public string Url { get; }

        public Server(string dataFile, string uploadFolder, int port)
        {
            data = JsonConvert.DeserializeObject<PlatformData>(File.ReadAllText(dataFile));
            foreach (var user in data.Users.Where(u => u.Id == Guid.Empty)) user.Id = Guid.NewGuid();
            uploads = uploadFolder;
            Directory.CreateDirectory(uploads);
            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
        }

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: PlatformApi.exe <data file> <uploads folder> [port]");
                Environment.Exit(2);
            }
            using (var server = new Server(args[0], args[1], args.Length > 2 ? int.Parse(args[2]) : 5080))
            {
                server.Start();
                Console.WriteLine("Platform API stand-in listening on " + server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        private void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return;
            }
            Handle(context);
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>Makes a fresh access/refresh token pair for the user.</summary>
        public AutoLoginModel IssueTokens(UserData user)
        {
            var model = new AutoLoginModel
            {
                AccessToken = Guid.NewGuid().ToString("N"),
                RefreshToken = Guid.NewGuid().ToString("N"),
                Token_type = "bearer",
                ExpiryDate = DateTime.UtcNow.AddSeconds(data.TokenLifetimeSeconds),
                AutoLogin = true,
                SSOProvider = ElnoLix.Utilities.Enums.SSOProvider.Elnolix
            };
            accessTokens[model.AccessToken] = Tuple.Create(user, model.ExpiryDate.Value);
            refreshTokens[model.RefreshToken] = user;
            return model;
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath.Trim('/');
            string route = path.ToLowerInvariant();
            UserData user = Authenticate(request.Headers["Authorization"]);
            Requests.Enqueue($"{request.HttpMethod} {path} {user?.Email}");
            Console.WriteLine($"{DateTime.UtcNow:O} {request.HttpMethod} {path} {user?.Email}");
            try
            {
                if (request.HttpMethod == "GET" && route.StartsWith("v2/temporaryfile/"))
                {
                    string file = Path.Combine(uploads, "temp", Path.Combine(path.Substring(17).Split('/').Select(Uri.UnescapeDataString).ToArray()));
                    if (!Path.GetFullPath(file).StartsWith(Path.GetFullPath(uploads)) || !File.Exists(file)) { Reply(context, 404, null, "Not found."); return; }
                    Write(context, 200, "application/pdf", File.ReadAllBytes(file));
                    return;
                }
                switch (request.HttpMethod + " " + route)
                {
                    case "POST v2/auth/login":
                        {
                            var body = ReadFields(request);
                            var found = data.Users.FirstOrDefault(u => string.Equals(u.Email, Field(body, "Email"), StringComparison.OrdinalIgnoreCase) && u.Password == Field(body, "Password"));
                            if (found == null) Reply(context, 401, null, "Invalid login credentials.");
                            else Reply(context, 200, IssueTokens(found));
                            return;
                        }
                    case "POST v2/auth/refreshtoken":
                        {
                            var body = ReadFields(request);
                            string refresh = Field(body, "RefreshToken") ?? Field(body, "refresh_token");
                            if (refresh == null || !refreshTokens.TryRemove(refresh, out UserData owner)) Reply(context, 401, null, "Invalid refresh token.");
                            else Reply(context, 200, IssueTokens(owner));
                            return;
                        }
                    case "POST v2/auth/loginsso":
                        {
                            string bearer = Bearer(request.Headers["Authorization"]);
                            var found = data.Users.FirstOrDefault(u => !string.IsNullOrEmpty(u.SsoToken) && u.SsoToken == bearer);
                            if (found == null) { Reply(context, 401, null, "Invalid login credentials."); return; }
                            accessTokens[bearer] = Tuple.Create(found, DateTime.UtcNow.AddSeconds(data.TokenLifetimeSeconds));
                            Reply(context, 200, new SSOLoginResult { LastLoginDate = DateTime.UtcNow });
                            return;
                        }
                    case "GET v2/configuration/appversion":
                        Reply(context, 200, data.AppVersion);
                        return;
                    case "GET v2/configuration/ping":
                        Reply(context, 200, DateTime.UtcNow);
                        return;
                }

                if (user == null)
                {
                    if (route == "v3/send/documentasync") Reply(context, 401, new UploadFileSuccessResponse(), "Unauthorized.");
                    else Reply(context, 401, null, "Unauthorized.");
                    return;
                }

                switch (request.HttpMethod + " " + route)
                {
                    case "GET v2/send/postboxes":
                        Reply(context, 200, user.Postboxes.Select(p => { p.UserEmail = user.Email; return p; }).ToList());
                        return;
                    case "GET v2/user/current":
                        Reply(context, 200, new UserCurrentDetails
                        {
                            Id = user.Id, FirstName = user.FirstName, LastName = user.LastName, Email = user.Email, OrganisationId = user.OrganisationId,
                            RecentActivity = DateTime.UtcNow, IsActive = user.IsActive, Permissions = JObject.FromObject(user.Permissions).ToObject<UserPermission>()
                        });
                        return;
                    case "GET v2/mydetails/permissions":
                        Reply(context, 200, user.Permissions);
                        return;
                    case "GET v2/configuration":
                        Reply(context, 200, data.Configuration);
                        return;
                    case "POST v3/send/documentasync":
                        {
                            var parts = ReadMultipart(request);
                            var file = parts.FirstOrDefault(p => p.Item2 != null);
                            string postboxId = parts.Where(p => p.Item1 == "PostboxId").Select(p => Encoding.UTF8.GetString(p.Item3)).FirstOrDefault();
                            var postbox = postboxId == null ? user.Postboxes.FirstOrDefault(p => p.IsDefault) : user.Postboxes.FirstOrDefault(p => p.Id == postboxId);
                            if (file == null) Reply(context, 400, new UploadFileSuccessResponse(), "No file was sent.");
                            else if (postbox == null) Reply(context, 400, new UploadFileSuccessResponse(), "Postbox not found.");
                            else
                            {
                                int id = Interlocked.Increment(ref lastSubmissionId);
                                string folder = Path.Combine(uploads, postbox.Id);
                                Directory.CreateDirectory(folder);
                                File.WriteAllBytes(Path.Combine(folder, id + "-" + Path.GetFileName(file.Item2)), file.Item3);
                                Reply(context, 200, new UploadFileSuccessResponse { DocumentSubmissionId = id, Success = true });
                            }
                            return;
                        }
                    case "POST v2/temporaryfile":
                        {
                            var file = ReadMultipart(request).FirstOrDefault(p => p.Item2 != null);
                            if (file == null) { Reply(context, 400, null, "No file was sent."); return; }
                            string guid = Guid.NewGuid().ToString("N"), name = Path.GetFileName(file.Item2);
                            Directory.CreateDirectory(Path.Combine(uploads, "temp", guid));
                            File.WriteAllBytes(Path.Combine(uploads, "temp", guid, name), file.Item3);
                            Write(context, 200, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject("v2/TemporaryFile/" + guid + "/" + Uri.EscapeDataString(name))));
                            return;
                        }
                }
                Reply(context, 404, null, "Not found.");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                try { Reply(context, 500, null, ex.Message); } catch (Exception) { }
            }
        }

        private static string Bearer(string header)
        {
            var parts = (header ?? string.Empty).Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length == 2 && parts[0].Equals("bearer", StringComparison.OrdinalIgnoreCase) ? parts[1].Trim() : null;
        }

        /// <summary>The user of an unexpired access token, else null.</summary>
        private UserData Authenticate(string header)
        {
            string token = Bearer(header);
            if (token == null || !accessTokens.TryGetValue(token, out var entry)) return null;
            if (entry.Item2 > DateTime.UtcNow) return entry.Item1;
            accessTokens.TryRemove(token, out entry);
            return null;
        }

        private void Reply(HttpListenerContext context, int status, object payload, string message = null)
        {
            string json = JsonConvert.SerializeObject(new ApiCoreResultModel<object> { StatusCode = status, Messages = message == null ? new List<string>() : new List<string> { message }, Data = payload },
                new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
            Write(context, status, "application/json", Encoding.UTF8.GetBytes(json));
        }

        private static void Write(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.KeepAlive = false;
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        /// <summary>A JSON object body, or a form-encoded one, as name/value pairs.</summary>
        private static Dictionary<string, string> ReadFields(HttpListenerRequest request)
        {
            string text = Encoding.UTF8.GetString(ReadBody(request)).Trim();
            if (text.StartsWith("{"))
                return JObject.Parse(text).Properties().ToDictionary(p => p.Name, p => p.Value.Type == JTokenType.Null ? null : p.Value.ToString(), StringComparer.OrdinalIgnoreCase);
            var form = HttpUtility.ParseQueryString(text);
            return form.AllKeys.Where(k => k != null).ToDictionary(k => k, k => form[k], StringComparer.OrdinalIgnoreCase);
        }

        private static string Field(Dictionary<string, string> fields, string name)
        {
            return fields.TryGetValue(name, out string value) && !string.IsNullOrEmpty(value) ? value : null;
        }

        /// <summary>The parts of a multipart/form-data body as (name, file name or null, content).</summary>
        private static List<Tuple<string, string, byte[]>> ReadMultipart(HttpListenerRequest request)
        {
            var result = new List<Tuple<string, string, byte[]>>();
            var boundaryMatch = Regex.Match(request.ContentType ?? string.Empty, "boundary=\"?([^\";]+)\"?");
            if (!boundaryMatch.Success) return result;
            byte[] body = ReadBody(request);
            byte[] boundary = Encoding.ASCII.GetBytes("--" + boundaryMatch.Groups[1].Value);
            int start = IndexOf(body, boundary, 0);
            while (start >= 0)
            {
                int headerStart = start + boundary.Length + 2;
                int next = IndexOf(body, boundary, headerStart);
                if (next < 0 || headerStart >= body.Length) break;
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headerStart);
                if (headerEnd < 0 || headerEnd > next) break;
                string headers = Encoding.UTF8.GetString(body, headerStart, headerEnd - headerStart);
                var name = Regex.Match(headers, "(?:^|;)\\s*name=\"?([^\";\\r\\n]*)\"?", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                var fileName = Regex.Match(headers, "(?:^|;)\\s*filename=\"?([^\";\\r\\n]*)\"?", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                int contentStart = headerEnd + 4, contentLength = next - 2 - contentStart;
                var content = new byte[Math.Max(0, contentLength)];
                Buffer.BlockCopy(body, contentStart, content, 0, content.Length);
                result.Add(Tuple.Create(name.Groups[1].Value, fileName.Success ? fileName.Groups[1].Value : null, content));
                start = next;
            }
            return result;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }
}
