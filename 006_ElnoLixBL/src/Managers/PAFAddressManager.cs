/*
 * Sends address lines to an address-cleansing web service whose key and URL come from app
 * settings, and deserialises the JSON reply into the caller's type. Check builds the form fields
 * and Call performs the HTTP request, putting request and reply failures into the returned
 * ResultModel.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using ElnoLix.CommonModels.Results;

namespace ElnoLix.BL.Managers
{
    public class PAFAddressManager
    {
        /// <summary>
        /// Both settings are read when the manager is created; an absent setting leaves its field
        /// null.
        /// </summary>
        private readonly string key = System.Configuration.ConfigurationManager.AppSettings["LoqateCleanseAPIKey"];
        private readonly string url = System.Configuration.ConfigurationManager.AppSettings["LoqateCleanseAPIURL"];

        public ResultModel<T> Check<T>(List<string> lines)
        {
            var separateOutCompanyAndDepartment = true;
            var separateOutTownCountyPostcode = true;
            // All lines go into one Addresses value, joined by commas and wrapped in double
            // quotes, so lines A and B are sent as "A,B" with the quotes, then URL-encoded.
            var refDic = new Dictionary<string, string>
            {
                { "Key", key },
                { "Addresses", "\"" + string.Join(",", lines) + "\"" },
                {"MatchLevel", "VanityPropertyOrStreet"},
                {"Lines", "5"},
                {"SeparateOutCompanyAndDepartment", separateOutCompanyAndDepartment.ToString()},
                {"SeparateOutTownCountyPostcode", separateOutTownCountyPostcode.ToString()},
            };
            // No auth token is passed, so Call adds no Authorization header; the key travels in
            // the form body instead.
            return Call<T>(url, "POST", string.Empty, refDic);
        }

        /// <summary>
        /// Every key and value is URL-encoded and appended as key=value&amp;. The result becomes
        /// the query string for GET or a UTF-8 form body for POST.
        /// </summary>
        private ResultModel<T> Call<T>(string url, string method, string auth, Dictionary<string, string> postdataDic)
        {
            var result = new ResultModel<T>();
            var postdata = string.Empty;
            if (postdataDic != null && postdataDic.Any())
            {
                foreach (var key in postdataDic.Keys)
                {
                    postdata += HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(postdataDic[key]) + "&";
                }
            }
            if (method == "GET")
            {
                url = url + "?" + postdata;
            }
            var httpRequest = WebRequest.CreateHttp(url);
            httpRequest.KeepAlive = true;
            // Timeout is in milliseconds, so a call may wait up to ten minutes.
            httpRequest.Timeout = 600000;
            httpRequest.Method = method;
            if (!string.IsNullOrEmpty(auth))
            {
                auth = " bearer " + auth;
                httpRequest.Headers.Add("Authorization", auth);
            }
            try
            {
                if (method == "POST")
                {
                    String encodedData = postdata;
                    byte[] encodedDataAsBytes = System.Text.Encoding.UTF8.GetBytes(encodedData);
                    httpRequest.ContentLength = encodedDataAsBytes.Length;
                    httpRequest.ContentType = "application/x-www-form-urlencoded";

                    using (Stream requestStream = httpRequest.GetRequestStream())
                        requestStream.Write(encodedDataAsBytes, 0, encodedDataAsBytes.Length);
                }
                // GetResponse throws a WebException for error statuses, which the catch turns into
                // IsCallSuccess false plus the message. Only an OK reply is deserialised into
                // Model.
                var response = (HttpWebResponse)httpRequest.GetResponse();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    result.IsCallSuccess = true;
                    // The body is read as UTF-8, so non-ASCII characters in the reply are kept.
                    System.Text.Encoding enc = System.Text.Encoding.UTF8;
                    using (var sr = new StreamReader(response.GetResponseStream(), enc))
                    {
                        var result1 = sr.ReadToEnd();
                        response.Close();
                        result.Model = JsonConvert.DeserializeObject<T>(result1);
                    }
                }
                response.Close();
            }
            catch (Exception ex)
            {
                result.IsCallSuccess = false;
                result.CallError = ex.Message;
            }
            return result;
        }
    }
}
