/*
 * Records one batch upload, keyed by a Guid instead of BaseEntity's int Id. It keeps item, upload
 * and failure counts, start and end times, and progress flags.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace CyneTro.Models.Entities
{
    class PostHistory
    {
        [Key]
        public Guid BatchId { get; set; }
        public string OriginalFileName { get; set; }
        /// <summary>
        /// The attribute ties WorkflowId to the Workflow navigation property below.
        /// </summary>
        [ForeignKey("Workflow")]
        public int WorkflowId { get; set; }
        public virtual WorkflowGridDataModel Workflow { get; set; }
        public bool IsProcessCompeleted { get; set; }
        public int TotalItems { get; set; }
        public int UploadedCount { get; set; }
        public int FailedCount { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>
        /// EndDate is not nullable, so an unfinished batch still holds some value here.
        /// </summary>
        public DateTime EndDate { get; set; }
        public bool IsUploadStarted { get; set; }
    }
}
