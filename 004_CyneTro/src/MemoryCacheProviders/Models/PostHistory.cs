/*
 * Records one upload batch keyed by BatchId: its source file name, its workflow, item totals with
 * upload and failure counts, start and end times, and status flags. As an IBaseModel it can be
 * stored by BinaryFileProvider, whose AddAsync sets its Id.
 */
using CyneTro.Models;
using System;

namespace CyneTro.MemoryCacheProviders.Models
{
    public class PostHistory : IBaseModel
    {
        public int Id { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }

        public Guid BatchId { get; set; }
        public string OriginalFileName { get; set; }
        public int WorkflowId { get; set; }
        public WorkflowGridDataModel Workflow { get; set; }
        public bool IsProcessCompeleted { get; set; }
        public int TotalItems { get; set; }
        public int UploadedCount { get; set; }
        public int FailedCount { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool IsUploadStarted { get; set; }

    }
}
