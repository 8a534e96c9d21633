/*
 * Stored key of one user in one organization, with its value, a masked form and a string of
 * allowed IPs. Both links are required, since their ids are non-nullable.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class ApiKey
    {
        public int Id { get; set; }
        public int OrganizationId { get; set; }
        public virtual Organization Organization { get; set; }
        public Guid UserProfileId { get; set; }
        public virtual UserProfile UserProfile { get; set; }
        public string ApiKeyValue { get; set; }
        public string ApiKeyMaskedValue { get; set; }
        public string AllowedIps { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
