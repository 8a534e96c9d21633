/*
 * Records a failure reason against a start and end page range of a document submission, keyed by
 * DocumentSubmissionId and stamped with its creation time.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class DocumentSubmissionError
    {
        public int Id { get; set; }
        public int DocumentSubmissionId { get; set; }
        public int StartPage { get; set; }
        public int EndPage { get; set; }
        public string Reason { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
