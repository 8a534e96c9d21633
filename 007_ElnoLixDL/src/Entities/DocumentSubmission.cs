/*
 * Stored submission of a document: type and status ids, name, optional postbox, the poster and a
 * client batch Guid. It also counts processed items and errors, with an optional total and a
 * per-item time in milliseconds. Further columns hold an optional on-behalf requester id, file
 * sizes, the preflighted file name, ExecutionArn, the data-item origin and attachments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace ElnoLix.DL.Entities
{
    public class DocumentSubmission
    {
        public int Id { get; set; }
        public int TypeId { get; set; }
        public int StatusId { get; set; }
        public string DocumentName { get; set; }
        public Guid? PostBoxId { get; set; }
        public virtual PostBox PostBox { get; set; }
        public Guid PostedByUserProfileId { get; set; }
        /// <summary>
        /// The poster link is required because its Guid is non-nullable. PostBoxId and
        /// OnBehalfRequestedByUserProfileId are nullable, so those links are optional.
        /// </summary>
        [ForeignKey("PostedByUserProfileId")]
        public virtual UserProfile PostedByUserProfile { get; set; }
        public Guid BatchIdFromClient { get; set; }
        public int ProcessedItemsCount { get; set; }
        public int ErrorsCount { get; set; }
        public int? TotalItemsCount { get; set; }
        public long SingleItemTimeInMilliseconds { get; set; }
        public Guid? OnBehalfRequestedByUserProfileId { get; set; }
        public double? OriginalFileSize { get; set; }
        public double? PreflightedFileSize { get; set; }
        public string PreflightedFileName { get; set; }
        public string ExecutionArn { get; set; }
        public bool CreatedFromDataItem { get; set; }
        public int? DataItemId { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public virtual ICollection<DocumentSubmissionAttachment> DocumentSubmissionAttachments { get; set; }
    }
}
