/*
 * Sends HTTP requests to the server in Setting.Server and turns each JSON reply into an
 * ApiCoreResultModel<T>; it also starts file downloads and uploads through WebClient. Call is
 * synchronous and sends form-encoded data. The two AsyncCall overloads await the response and send
 * POST bodies as JSON, one taking a string dictionary and the other any object. Each request
 * method first passes a non-empty token through TokenManager.GetAccessTokenIfExpired, then puts
 * Setting.Server in front of the relative url, and turns request and parse failures into the
 * result's Messages. DownloadFile keeps its tray icon, callback and target path in static fields
 * that the WebClient handlers read, so only one download's state is held at a time.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Text;
using System.Net.Http;
using System.Web;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElnoLix.CommonModels.Results;
using System.Net.Http.Headers;
using ElnoLix.CommonModels.Extensions;
using System.Windows.Forms;

namespace CyneTro.BL
{
    class APICaller
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(APICaller));
        /// <summary>
        /// These three fields are set by DownloadFile and read by the static WebClient handlers. A
        /// second DownloadFile call replaces them even if an earlier download is still running.
        /// </summary>
        private static NotifyIcon TrayIcon = null;
        private static Func<string, bool> DownloadCompletedCallback = null;
        private static string DownloadedFilePath = null;

        /// <summary>
        /// Builds a "key=value&amp;" string from postdataDic, URL-encoding each key and value. For
        /// GET it is appended after '?', and for POST it is written as the body. Example: {a:"1",
        /// b:"x y"} gives "a=1&amp;b=x+y&amp;", so a GET to "v2/Items" requests Setting.Server +
        /// "v2/Items?a=1&amp;b=x+y&amp;". A reply other than 200 that does not throw returns the
        /// freshly created result unchanged.
        /// </summary>
        public static ApiCoreResultModel<T> Call<T>(string url, string method, string auth, Dictionary<string, string> postdataDic, bool tryTokenRefresh = true)
        {
            // The token check runs only when auth is non-empty and tryTokenRefresh is set. The
            // refresh task is waited on synchronously, so this blocks the calling thread.
            if (!string.IsNullOrEmpty(auth) & tryTokenRefresh)
            {
                //Token may be expired in this case need to refresh and use.
                auth = TokenManager.GetAccessTokenIfExpired(auth, LoginManager.IsMicrosoftLogin).GetAwaiter().GetResult();

                // This UnauthorizedAccessException is thrown before the try below, so it reaches
                // the caller instead of ending up in the result.
                if (string.IsNullOrEmpty(auth))
                {
                    logger.Error("Failed to refresh access token.");
                    throw new UnauthorizedAccessException("Failed to refresh access token.");
                }
            }

            ApiCoreResultModel<T> result = new ApiCoreResultModel<T>();
            string postData = string.Empty;

            if (postdataDic != null && postdataDic.Any())
            {
                foreach (string key in postdataDic.Keys)
                {
                    postData += HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(postdataDic[key]) + "&";
                }
            }

            // For GET the '?' is added even when there is no post data, which leaves a trailing
            // "?".
            if (method == "GET") url += "?" + postData;


            // url is taken as relative, and Setting.Server is put in front of it only after the
            // query string is added.
            url = Setting.Server + url;

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.CreateHttp(url);
            webRequest.KeepAlive = true;
            // Timeout is in milliseconds, so 600000 is ten minutes.
            webRequest.Timeout = 600000;
            webRequest.Method = method;
            if (!string.IsNullOrEmpty(auth))
            {
                // The header value becomes " bearer " plus the token, and auth itself is
                // overwritten with that text.
                auth = " bearer " + auth;
                webRequest.Headers.Add("Authorization", auth);
            }

            // ContentLength is set from the UTF-8 byte count before the request stream is opened,
            // because HttpWebRequest does not allow it to change afterwards.
            if (method == "POST")
            {
                byte[] bytes = Encoding.UTF8.GetBytes(postData);

                webRequest.ContentLength = bytes.Length;
                // The body is written before the try, so a failure to open the request stream
                // reaches the caller.
                using (Stream stream = webRequest.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            try
            {
                var response = (HttpWebResponse)webRequest.GetResponse();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // result is replaced by the deserialized reply a few lines below, so the
                    // StatusCode that is returned is whatever the JSON body holds.
                    result.StatusCode = (int)response.StatusCode;
                    // The body is decoded as UTF-8.
                    var encoding = Encoding.UTF8;
                    using (var reader = new StreamReader(response.GetResponseStream(), encoding))
                    {
                        string responseText = reader.ReadToEnd();
                        response.Close();
                        result = JsonConvert.DeserializeObject<ApiCoreResultModel<T>>(responseText);
                    }
                }
                response.Close();
            }
            catch(Exception ex)
            {
                // For TokenModel calls the post data is cleared first, so the log line below
                // leaves it out.
                if (typeof(T) == typeof(TokenModel))
                {
                    postdataDic = null;
                }
                // Messages is replaced with a single entry holding the exception text.
                result.Messages = new List<string> { ex.Message };
                logger.Error(string.Format("Something went wrong when try to call {0}, method: {1}, post data: {2}", url, method, postdataDic != null ? JsonConvert.SerializeObject(postdataDic) : string.Empty), ex);
            }
            return result;
        }

        /// <summary>
        /// Follows the same steps as Call, but awaits the token check and the response. For POST it
        /// sends the dictionary as a JSON object instead of a form string. postdataDic must not be
        /// null, because its Keys are read without a check. A GET query is added only when the
        /// dictionary has entries; for example {id:"7"} adds "?id=7&amp;".
        /// </summary>
        public static async Task<ApiCoreResultModel<T>> AsyncCall<T>(string url, string method, string auth, Dictionary<string, string> postdataDic, bool tryTokenRefresh = true)
        {
            if (!string.IsNullOrEmpty(auth) & tryTokenRefresh)
            {
                //Token may be expired in this case need to refresh and use.
                auth = await TokenManager.GetAccessTokenIfExpired(auth, LoginManager.IsMicrosoftLogin).ConfigureAwait(false);
                if (string.IsNullOrEmpty(auth))
                {
                    logger.Error("Failed to refresh access token.");
                    throw new UnauthorizedAccessException("Failed to refresh access token.");
                }
            }

            ApiCoreResultModel<T> result = new ApiCoreResultModel<T>();

            string postData = string.Empty;

            // The form string is built for every method, but only GET uses it; POST serializes the
            // dictionary instead.
            foreach (string key in postdataDic.Keys)
            {
                postData += HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(postdataDic[key]) + "&";
            }

            if (method == "GET" && postdataDic.Keys.Any())
            {
                url += "?" + postData;
            }

            url = Setting.Server + url;

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.CreateHttp(url);
            webRequest.Method = method;
            if (!string.IsNullOrEmpty(auth))
            {
                auth = " bearer " + auth;
                webRequest.Headers.Add("Authorization", auth);
            }

            if (method == "POST")
            {
                // The body is the dictionary as JSON, for example {"id":"7"}.
                webRequest.ContentType = "application/json";
                string json = JsonConvert.SerializeObject(postdataDic);
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                webRequest.ContentLength = bytes.Length;
                using (Stream stream = webRequest.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            try
            {
                // GetResponseAsync throws WebException for error status codes, and the catch below
                // handles it. On success the status is read from the response before the
                // deserialized JSON replaces result.
                using (var response = await webRequest.GetResponseAsync())
                {
                    result.StatusCode = (int)((HttpWebResponse)response).StatusCode;
                    var encoding = Encoding.UTF8;
                    using (var reader = new StreamReader(response.GetResponseStream(), encoding))
                    {
                        string responseText = reader.ReadToEnd();
                        response.Close();
                        result = JsonConvert.DeserializeObject<ApiCoreResultModel<T>>(responseText);

                    }
                    response.Close();
                }
            }
            catch (Exception ex)
            {
                // In this overload, AutoLoginModel calls have their post data dropped from the
                // log.
                if (typeof(T) == typeof(AutoLoginModel))
                {
                    postdataDic = null;
                }

                result.Messages = new List<string> { ex.Message };
                logger.Error(string.Format("Something went wrong when try to call {0}, method: {1}, post data: {2}", url, method, postdataDic != null ? JsonConvert.SerializeObject(postdataDic) : string.Empty), ex);
            }
            return result;
        }

        /// <summary>
        /// Overload for any body object, serialized as indented JSON for POST. For other methods
        /// postdata is not sent at all and no query string is added. The token check here blocks on
        /// GetAwaiter().GetResult() instead of awaiting.
        /// </summary>
        public static async Task<ApiCoreResultModel<T>> AsyncCall<T>(string url, string method, string auth, object postdata, bool tryTokenRefresh = true)
        {
            if (!string.IsNullOrEmpty(auth) & tryTokenRefresh)
            {
                //Token may be expired in this case need to refresh and use.
                auth = TokenManager.GetAccessTokenIfExpired(auth, LoginManager.IsMicrosoftLogin).GetAwaiter().GetResult();

                if (string.IsNullOrEmpty(auth))
                {
                    logger.Error("Failed to refresh access token.");
                    throw new UnauthorizedAccessException("Failed to refresh access token.");
                }
            }
            ApiCoreResultModel<T> result = new ApiCoreResultModel<T>();

            url = Setting.Server + url;
            var webRequest = (HttpWebRequest)WebRequest.CreateHttp(url);
            webRequest.Method = method;
            if (!string.IsNullOrEmpty(auth))
            {
                // This overload writes "bearer " without the leading space used by the other two.
                webRequest.Headers.Add("Authorization", "bearer " + auth);
            }

            if (method == "POST")
            {
                webRequest.ContentType = "application/json";
                var json = JsonConvert.SerializeObject(postdata, Formatting.Indented);
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                webRequest.ContentLength = bytes.Length;
                using (Stream stream = webRequest.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            try
            {
                using (var response = await webRequest.GetResponseAsync())
                {
                    result.StatusCode = (int)((HttpWebResponse)response).StatusCode;

                    using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        string responseText = reader.ReadToEnd();

                        result = JsonConvert.DeserializeObject<ApiCoreResultModel<T>>(responseText);
                    }
                }
            }
            catch (Exception ex)
            {
                result.Messages = new List<string> { ex.Message };
                // postdata is always serialized into the log; this overload does not leave it out
                // for any result type.
                logger.Error(string.Format("Something went wrong when try to call {0}, method: {1}, post data: {2}", url, method, postdata != null ? JsonConvert.SerializeObject(postdata) : string.Empty), ex);
            }

            return result;
        }

        /// <summary>
        /// Returns true as soon as the download starts. The callback then gets the target path
        /// only when the download succeeds; a failed or cancelled download is logged instead.
        /// The file name is the last segment of address, e.g.
        /// .../report.pdf is saved as &lt;folder&gt;\report.pdf. trayIcon must not be null.
        /// </summary>
        public static bool DownloadFile(string address, string folder, NotifyIcon trayIcon, Func<string, bool> callback)
        {
            // The state goes into static fields because the static completion handlers receive
            // only the sender and the event args.
            TrayIcon = trayIcon;
            DownloadCompletedCallback = callback;

            TrayIcon.Text = "Downloading...";

            string fileName = Path.GetFileName(address);
            DownloadedFilePath = Path.Combine(folder, fileName);

            WebClient webClient = new WebClient();
            try
            {
                // Both handlers are attached before DownloadFileAsync starts, so no progress or
                // completion event can be missed.
                webClient.AddDefaultProxy();
                webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
                webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;
                webClient.DownloadFileAsync(new Uri(address), DownloadedFilePath);
                return true;
            }
            catch (Exception ex)
            {
                // This log line reads callback.Method.Name, so callback must be non-null on this
                // path.
                logger.Error(string.Format("Something went wrong when trying to download file - address: {0}, folder: {1}, callback: {2}", address, folder, callback.Method.Name), ex);
                return false;
            }

        }

        private static void WebClient_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                logger.Error(string.Format("Download did not complete - path: {0}, cancelled: {1}", DownloadedFilePath, e.Cancelled), e.Error);
                return;
            }
            // The bool that the callback returns is discarded.
            DownloadCompletedCallback(DownloadedFilePath);
        }

        private static void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // For example, 42 shows "Downloading... (42%)" as the tray icon text.
            TrayIcon.Text = string.Format("Downloading... ({0}%)", e.ProgressPercentage);
        }

        /// <summary>
        /// Unlike the other members, this is an instance method. It sends the file with a batchId
        /// header through UploadFileAsync. That call returns at once and no event is subscribed, so
        /// this method reports neither success nor failure.
        /// </summary>
        public void Upload(string address, string filePath, string batchId)
        {
            WebClient webClient = new WebClient();

            webClient.AddDefaultProxy();

            var uri = new Uri(address);
            var header = new WebHeaderCollection();
            header.Add("batchId", batchId);
            webClient.Headers.Add(header);

            webClient.UploadFileAsync(uri, filePath);
        }
    }
}
