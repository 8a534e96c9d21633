/*
 * Records one file attached to a document submission, linked by DocumentSubmissionId, with its
 * order number, original size, creation and update times and an optional preflighted file name.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class DocumentSubmissionAttachment
    {
        public int Id { get; set; }
        public int DocumentSubmissionId { get; set; }
        public string FileName { get; set; }
        public int OrderNumber { get; set; }
        public float OriginalFileSize { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public string PreflightedFileName { get; set; }
    }
}
