/*
 * Stored library file of one organisation and user, with its original and S3 file names.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class DocumentLibrary
    {
        public int Id { get; set; }
        public int OrganisationId { get; set; }
        public Guid UserProfileId { get; set; }
        public string OriginalFilename { get; set; }
        public string S3Filename { get; set; }
    }
}
