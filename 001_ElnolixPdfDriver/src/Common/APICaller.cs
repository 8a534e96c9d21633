/*
 * Sends HTTP requests to the configured API base URL and turns JSON replies into
 * ApiCoreResultModel<T>. Unless an SSO login is active, each method first passes the auth token
 * through TokenManager.GetAccessTokenIfExpired. Call is blocking; the two AsyncCall overloads
 * await the response. Failures are logged and returned in Messages instead of being thrown.
 * Dictionary data becomes a query string for GET and a JSON body for POST. The object overload
 * only ever sends a JSON body.
 */
using Newtonsoft.Json;
using Elnolix.PdfDriver.BL;
using ElnoLix.CommonModels.Results;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Timer = System.Timers.Timer;

namespace Elnolix.PdfDriver.Common
{
    internal class APICaller
    {
        #region Fields

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(APICaller));
        #endregion
        #region Public methods


        /// <summary>
        /// Blocking variant; it waits for the token check synchronously.
        /// </summary>
        public static ApiCoreResultModel<T> Call<T>(string url, string method, string auth, Dictionary<string, string> postdataDic)
        {
            if (!string.IsNullOrEmpty(auth) && !MicrosoftSSOManager.IsMicrosoftLogin)
            {
                auth = TokenManager.GetAccessTokenIfExpired(auth).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            ApiCoreResultModel<T> result = new ApiCoreResultModel<T>();
            string HttpData = string.Empty;
            // Builds a form-encoded string with a trailing "&". For example, {"a":"b c"} becomes
            // "a=b+c&".
            if (postdataDic != null && postdataDic.Any())
            {
                foreach (string key in postdataDic.Keys)
                {
                    HttpData += HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(postdataDic[key]) + "&";
                }
            }

            // The encoded pairs are used only for GET; POST sends the same dictionary as JSON
            // instead.
            if (method == "GET" && postdataDic != null && postdataDic.Keys.Any())
            {
                url = url + "?" + HttpData;
            }

            // url is a path relative to Settings.ApiUrl, for example "v2/Auth/LoginSSO".
            url = Settings.ApiUrl + url;
            var request = WebRequest.CreateHttp(url);
            request.KeepAlive = true;
            // Only this blocking variant sets keep-alive and a timeout; the async overloads keep
            // the HttpWebRequest defaults.
            request.Timeout = 600 * 1000; //10 mins
            request.Method = method;

            if (!string.IsNullOrEmpty(auth))
            {
                auth = " bearer " + auth;
                request.Headers.Add(HttpRequestHeader.Authorization, auth);
            }

            try
            {
                if (method == "POST")
                {
                    request.ContentType = "application/json";
                    var str = JsonConvert.SerializeObject(postdataDic);
                    var bytes = Encoding.UTF8.GetBytes(str);
                    request.ContentLength = bytes.Length;
                    using (Stream os = request.GetRequestStream())
                    {
                        os.Write(bytes, 0, bytes.Length);
                    }
                }

                var response = (HttpWebResponse)request.GetResponse();

                // A success code other than 200 leaves result as a new, empty model. Error codes
                // make GetResponse throw a WebException, which the catch handles.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    result.StatusCode = (int)response.StatusCode;
                    var encoding = Encoding.UTF8;

                    using (var reader = new StreamReader(response.GetResponseStream(), encoding))
                    {
                        string pjson = reader.ReadToEnd();
                        response.Close();
                        // Deserializing replaces result, so the final StatusCode is the one
                        // carried in the JSON body, not the HTTP status set above.
                        result = JsonConvert.DeserializeObject<ApiCoreResultModel<T>>(pjson);
                    }
                }
                response.Close();
            }
            catch (Exception ex)
            {
                // For this result type the posted values are dropped before logging, so they never
                // appear in the log line.
                if (typeof(T) == typeof(ElnoLix.CommonModels.Results.AutoLoginModel))
                {
                    postdataDic = null;
                }
                logger.Error($"Something went wrong when try to call {url}, method: {method}, post data: {(postdataDic != null ? JsonConvert.SerializeObject(postdataDic) : string.Empty)}", ex);
                // The caller sees the exception text in Messages, with the other fields left at
                // their defaults.
                result.Messages = new List<string> { ex.Message };
            }

            return result;
        }

        /// <summary>
        /// Same flow as Call. The dictionary is read before the try, so this overload expects a
        /// non-null one.
        /// </summary>
        public static async Task<ApiCoreResultModel<T>> AsyncCall<T>(string url, string method, string auth, Dictionary<string, string> postdataDic)
        {
            if (!string.IsNullOrEmpty(auth) && !MicrosoftSSOManager.IsMicrosoftLogin)
            {
                auth = await TokenManager.GetAccessTokenIfExpired(auth);
            }
            var result = new ApiCoreResultModel<T>();
            string HttpData = string.Empty;
            foreach (string key in postdataDic.Keys)
            {
                HttpData += HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(postdataDic[key]) + "&";
            }

            if (method == "GET" && postdataDic.Keys.Any())
            {
                url = url + "?" + HttpData;
            }

            url = Settings.ApiUrl + url;
            var request = WebRequest.CreateHttp(url);
            request.Method = method;

            if (!string.IsNullOrEmpty(auth))
            {
                auth = " bearer " + auth;
                request.Headers.Add(HttpRequestHeader.Authorization, auth);
            }

            try
            {
                if (method == "POST")
                {
                    request.ContentType = "application/json";
                    var str = JsonConvert.SerializeObject(postdataDic);
                    var bytes = Encoding.UTF8.GetBytes(str);
                    request.ContentLength = bytes.Length;
                    using (Stream os = request.GetRequestStream())
                    {
                        os.Write(bytes, 0, bytes.Length);
                    }
                }

                // Error statuses surface here as a WebException and go to the catch.
                using (var response = await request.GetResponseAsync())
                {
                    result.StatusCode = (int)((HttpWebResponse)response).StatusCode;
                    var encoding = Encoding.UTF8;

                    using (var reader = new StreamReader(response.GetResponseStream(), encoding))
                    {
                        string pjson = reader.ReadToEnd();
                        response.Close();
                        result = JsonConvert.DeserializeObject<ApiCoreResultModel<T>>(pjson);
                    }
                    response.Close();
                    return result;
                }
            }
            catch (Exception ex)
            {
                if (typeof(T) == typeof(ElnoLix.CommonModels.Results.AutoLoginModel))
                {
                    postdataDic = null;
                }
                logger.Error($"Something went wrong when try to call {url}, method: {method}, post data: {(postdataDic != null ? JsonConvert.SerializeObject(postdataDic) : string.Empty)}", ex);
                result.Messages = new List<string> { ex.Message };
            }
            return result;
        }

        /// <summary>
        /// Serializes any object as indented JSON for POST. It never builds a query string, so a
        /// GET here sends only the URL.
        /// </summary>
        public static async Task<ApiCoreResultModel<T>> AsyncCall<T>(string url, string method, string auth, object postdata)
        {
            if (!string.IsNullOrEmpty(auth) && !MicrosoftSSOManager.IsMicrosoftLogin)
            {
                auth = await TokenManager.GetAccessTokenIfExpired(auth);
            }
            var result = new ApiCoreResultModel<T>();

            url = Settings.ApiUrl + url;
            var request = WebRequest.CreateHttp(url);
            request.Method = method;

            if (!string.IsNullOrEmpty(auth))
            {
                // This overload writes "bearer " with no leading space, unlike the dictionary
                // versions.
                request.Headers.Add(HttpRequestHeader.Authorization, "bearer " + auth);
            }

            try
            {
                if (method == "POST")
                {
                    request.ContentType = "application/json";
                    var str = JsonConvert.SerializeObject(postdata, Formatting.Indented);
                    var bytes = Encoding.UTF8.GetBytes(str);
                    request.ContentLength = bytes.Length;
                    using (Stream os = request.GetRequestStream())
                    {
                        os.Write(bytes, 0, bytes.Length);
                    }
                }

                using (var response = await request.GetResponseAsync())
                {
                    result.StatusCode = (int)((HttpWebResponse)response).StatusCode;

                    using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        var resultStr = reader.ReadToEnd();
                        // As in the other variants, the result's status code comes from the
                        // deserialized body.
                        result = JsonConvert.DeserializeObject<ApiCoreResultModel<T>>(resultStr);
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the dictionary overloads, this one logs the posted object for every
                // result type.
                logger.Error($"Something went wrong when try to call {url}, method: {method}, post data: {(postdata != null ? JsonConvert.SerializeObject(postdata) : string.Empty)}", ex);
                result.Messages = new List<string> { ex.Message };
            }
            return result;
        }

        static readonly System.Windows.Forms.NotifyIcon TrayIcon = null;

        static readonly Func<string, bool> DownloadCompletedCallback = null;

        static readonly string DownloadedFilePath = null;

        static void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            DownloadCompletedCallback(DownloadedFilePath);
        }
        static void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            TrayIcon.Text = $"Downloading... ({e.ProgressPercentage}%)";
        }

        #endregion
    }
}
