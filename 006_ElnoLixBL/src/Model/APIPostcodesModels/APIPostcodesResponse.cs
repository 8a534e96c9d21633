/*
 * Holds a postcode lookup reply read with Json.NET. It maps the JSON "result" and "error" fields
 * and works out success from Status.
 */
using Newtonsoft.Json;

namespace ElnoLix.BL.Model.APIPostcodesModels
{
    public class APIPostcodesResponse
    {
        public int Status { get; set; }

        [JsonProperty(PropertyName = "result")]
        public PostCodes PostCodes { get; set; }

        [JsonProperty(PropertyName = "error")]
        public string ErrorMessage { get; set; }

        public bool IsSuccessStatusCode
        {
            // Only a Status of exactly 200 counts as success, so 201 or 204 both give false.
            get { return Status == 200; }
        }
    }
}
