/*
 * Records one Royal Mail manifest submission: its manifest, participant and supply chain ids,
 * submission, handover and deadline dates, a status linked through RoyalMailManifestStatus, and a
 * response code and error message.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class RoyalMailManifest
    {
        public int Id { get; set; }
        public int ManifestId { get; set; }
        public int ParticipantId { get; set; }
        public int SupplyChainId { get; set; }
        public DateTime SubmissionDate { get; set; }
        public DateTime HandoverDate { get; set; }
        public DateTime SubmissionDeadline { get; set; }
        public int StatusId { get; set; }
        public virtual RoyalMailManifestStatus Status { get; set; }
        public int ResponseCode { get; set; }
        public string ErrorMessage { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
