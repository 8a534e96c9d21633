/*
 * Data for showing a document submission in a user interface: its ids, date, status, counts, print
 * and postage choices, cost and email report state.
 */
using System;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.CommonModels.Models
{
    // UI document submission class
    public class UIDocumentSubmissionModel
    {
        public int Id { get; set; }

        public bool IsArchived { get; set; }

        public DateTime CreatedDate { get; set; }

        public int TypeId { get; set; }

        public int StatusId { get; set; }

        /// <summary>
        /// Nullable, so a total that is not yet known stays apart from zero, while
        /// ProcessedItemsCount is a plain int.
        /// </summary>
        public int? TotalItemsCount { get; set; }

        public int ProcessedItemsCount { get; set; }

        public string FileName { get; set; }

        public string Reference { get; set; }

        /// <summary>
        /// IsColor, IsSimplex and PostageTypeId are nullable, so a submission may carry no print or
        /// postage choice.
        /// </summary>
        public bool? IsColor { get; set; }

        public int? PostageTypeId { get; set; }

        public int ErrorsCount { get; set; }

        public string ReasonForFailure { get; set; }

        public long AverageItemProcessingTime { get; set; }

        public decimal Cost { get; set; }

        public bool? IsSimplex { get; set; }

        public int AttachmentsCount { get; set; }

        public ReportStatus? EmailReportStatus { get; set; }
    }
}
