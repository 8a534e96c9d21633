/*
 * Shapes a list of submission statuses as three types: a wrapper for the sequence, one model per
 * submission with its counts and timing, and an optional first error with its page range.
 */
using System;
using System.Collections.Generic;

namespace ElnoLix.CommonModels.Models
{
    public class GetSubmissionResponseModel
    {
        public IEnumerable<GetSubmissionModel> SubmissionStatuses { get; set; }
    }

    public class GetSubmissionModel
    {
        public int Id { get; set; }
        public string FileName { get; set; }
        public DateTime CreatedDate { get; set; }
        public int StatusId { get; set; }
        /// <summary>
        /// Nullable, unlike the other counts, so an unknown recipient count stays apart from zero.
        /// </summary>
        public int? RecipientsCount { get; set; }
        public int ProcessedItemsCount { get; set; }
        public int ErrorsCount { get; set; }
        public long AverageItemProcessingTime { get; set; }
        public int TypeId { get; set; }
        /// <summary>
        /// Holds one error only, and is null when none is set.
        /// </summary>
        public GetSubmissionErrorModel FirstError { get; set; }
    }

    public class GetSubmissionErrorModel
    {
        public string Reason { get; set; }
        public int StartPage { get; set; }
        public int EndPage { get; set; }
    }
}
