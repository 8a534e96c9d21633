/*
 * Tracks one document submission through processing. It holds the postbox, type and status ids,
 * and counters for processed items and errors; TotalItemsCount is nullable, unlike those two
 * counters. It also keeps file names and sizes before and after preflight, and an execution
 * identifier.
 */
using System;
using Newtonsoft.Json;

namespace ElnoLix.BL.Model
{
    public class DocumentSubmissionModel : BaseModel
    {
        public int TypeId { get; set; }
        public PostboxModel PostBox { get; set; }
        public string DocumentName { get; set; }
        public string BatchIdFromClient { get; set; }
        public int StatusId { get; set; }
        public int? TotalItemsCount { get; set; }
        public int ProcessedItemsCount { get; set; }
        public int ErrorsCount { get; set; }
        public long SingleItemTimeInMilliseconds { get; set; }
        /// <summary>
        /// Newtonsoft.Json skips this property when serialising and deserialising, so the posting
        /// user's profile is neither written to nor read from JSON.
        /// </summary>
        [JsonIgnore]
        public UserProfileModel PostedByUserProfile { get; set; }
        public Guid? OnBehalfRequestedByUserProfileId { get; set; }
        public string PreflightedFileName { get; set; }
        public double? OriginalFileSize { get; set; }
        public double? PreflightedFileSize { get; set; }
        public bool? CreatedFromDataItem { get; set; }
        public string ExecutionArn { get; set; }
        public int? DataItemId { get; set; }
    }
}
