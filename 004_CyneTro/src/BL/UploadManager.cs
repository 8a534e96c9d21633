/*
 * Sends one file to a postbox as a multipart POST authorised with the caller's bearer token. The
 * method blocks on the asynchronous HTTP calls and reports the outcome as a bool plus a message.
 */
using ElnoLix.CommonModels.Models;
using ElnoLix.CommonModels.Results;
using ElnoLix.Utilities.Enums;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace CyneTro.BL
{
    /// <summary>
    /// Sends a dropped document to the user's postbox on the server.
    /// </summary>
    internal class UploadManager : BaseManager
    {
        public UploadManager() : base(typeof(UploadManager)) { }

        /// <summary>
        /// Posts the file to v3/Send/DocumentAsync. On failure message holds the server's first
        /// message (e.g. "Unauthorized.") or the exception text.
        /// </summary>
        public bool UploadFile(string filePath, string accessToken, string postboxId, out string message)
        {
            message = string.Empty;
            // Each call gets a new HttpClient. Both it and the form content, which holds the file
            // stream, are disposed when the method returns.
            using (var httpClient = new HttpClient())
            using (var uploadFileRequest = new MultipartFormDataContent())
            {
                try
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                    uploadFileRequest.Add(new StringContent(postboxId), "PostboxId");
                    // The upload method goes as the enum's numeric value written as text.
                    uploadFileRequest.Add(new StringContent(((int)UploadMethodTypes.PostboxForWindows).ToString()), "UploadMethod");

                    // The file is opened inside try, so a missing or locked file ends in the catch
                    // and message holds the exception text.
                    var fileContent = new StreamContent(File.OpenRead(filePath));
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    uploadFileRequest.Add(fileContent, "File", Path.GetFileName(filePath));

                    // GetAwaiter().GetResult() blocks the calling thread until the response
                    // arrives and rethrows the original exception rather than an
                    // AggregateException.
                    var response = httpClient.PostAsync(Setting.Server + "v3/Send/DocumentAsync", uploadFileRequest).GetAwaiter().GetResult();
                    var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    var result = JsonConvert.DeserializeObject<ApiCoreResultModel<UploadFileSuccessResponse>>(body);

                    // Success needs a parsed body with data and its Success flag set. A body that
                    // deserialises to null fails here, while a body that is not JSON throws and
                    // lands in the catch.
                    if (result?.Data == null || !result.Data.Success)
                    {
                        // Falls back to the HTTP reason phrase when the body carries no message.
                        message = result?.Messages?.FirstOrDefault() ?? response.ReasonPhrase;
                        return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                    logger.Error($"Something went wrong when trying to upload file. Filepath: {filePath}, PostboxId: {postboxId}.", ex);
                    return false;
                }
            }
        }
    }
}
