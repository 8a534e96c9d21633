/*
 * Fetches postcode details from a JSON HTTP API, blocking on each request, and turns every outcome
 * into an APIPostcodesResponse. A Status other than 200 in the response body, or any exception, is
 * logged. Either case is returned as a response with Status -1 and an error message, so callers
 * check Status instead of catching exceptions.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.BL.Model.APIPostcodesModels;

namespace ElnoLix.BL.Managers
{
    public class PostcodesCaller : IPostcodesCaller
    {
        private readonly HttpClient httpClient;
        private readonly NLogLogger logger;

        /// <summary>
        /// One HttpClient is created per instance and reused for all its calls, with JSON as the
        /// only Accept type.
        /// </summary>
        public PostcodesCaller()
        {
            httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(
            new MediaTypeWithQualityHeaderValue("application/json"));
            logger = new NLogLogger("postcodes-caller");
        }

        public APIPostcodesResponse GetPostCodeDetails(string url)
        {
            try
            {
                // .Result blocks the calling thread until the request and the body read finish;
                // their failures surface as exceptions caught below.
                HttpResponseMessage response = httpClient.GetAsync(url).Result;
                var apiPostcodeResponse = response.Content.ReadAsAsync<APIPostcodesResponse>().Result;

                // The status checked is the Status field inside the deserialised body, not the
                // HTTP status code of the response.
                if (apiPostcodeResponse.Status != 200)
                {
                    logger.LogError("Getting postcode from " + url + " did not return status 200. Got error: " + apiPostcodeResponse.ErrorMessage);
                    return new APIPostcodesResponse()
                    {
                        Status = -1,
                        ErrorMessage = apiPostcodeResponse.ErrorMessage
                    };
                }

                logger.LogInfo("Postcode successfully retrieved. URL: " + url);
                return apiPostcodeResponse;
            }
            catch (Exception ex)
            {
                logger.LogError("Error while getting postcode from " + url + ".", ex);

                return new APIPostcodesResponse()
                {
                    Status = -1,
                    ErrorMessage = ex.Message
                };
            }
        }
    }
}
