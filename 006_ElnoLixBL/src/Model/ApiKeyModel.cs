/*
 * Holds an API key together with its owning organization, its user profile and an allowed-IP
 * string, and derives a shortened form of the key for display.
 */
using ElnoLix.Utilities;
using System;

namespace ElnoLix.BL.Model
{
    public class ApiKeyModel : BaseModel
    {
        public string ApiKeyValue { get; set; }
        public string ApiKeyMaskedValue
        {
            get
            {
                // Keeps the first four characters and the four that start five from the end. For a
                // 10-character key this shows characters 0–3 and 5–8. A null key, or one under
                // five characters, throws.
                return this.ApiKeyValue.Substring(0, 4) + " (...) " + this.ApiKeyValue.Substring(this.ApiKeyValue.Length - 5, 4);
            }
        }
        public int OrganizationId { get; set; }
        public virtual OrganizationModel Organization { get; set; }
        public Guid UserProfileId { get; set; }
        public virtual UserProfileModel UserProfile { get; set; }
        public string AllowedIps { get; set; }
    }
}
