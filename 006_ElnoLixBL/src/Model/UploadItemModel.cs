/*
 * Describes one uploaded item: its batch id, original file name, PBID, attachment strings,
 * collected key-value data and the posted file itself.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ElnoLix.BL.Model
{
    public class UploadItemModel
    {
        public string BatchId { get; set; }
        public string OriginalFileName { get; set; }
        public string PBID { get; set; }
        public List<string> Attachments { get; set; }
        /// <summary>
        /// Json.NET skips this member, so the file object is left out whenever the model is
        /// serialized to JSON.
        /// </summary>
        [JsonIgnore]
        public PostedFile File { get; set; }
        public Dictionary<string, string> CollectedData { get; set; }
    }
}
