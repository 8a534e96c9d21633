/*
 * Summarises a batch by id, reference, name and status. It carries separate sequences of manifest
 * ids, manifest statuses and submitted dates, plus creation and last-update audit fields.
 */
using System;
using System.Collections.Generic;

namespace ElnoLix.BL.Model
{
    public class BatchDetails
    {
        public int BatchId { get; set; }
        public string BatchReference { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public IEnumerable<int> ManifestId { get; set; }
        public IEnumerable<string> ManifestStatus { get; set; }
        public IEnumerable<DateTime> SubmittedDate { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public string UpdatedBy { get; set; }
    }
}
