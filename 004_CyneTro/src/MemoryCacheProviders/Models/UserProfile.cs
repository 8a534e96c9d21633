/*
 * Holds a user's details: email, names, active and auto-login flags, the access token, and flags
 * for mono, colour, each print class and price visibility. Its Id is a Guid, the same type as
 * Workflow.UserProfileId, and its UpdatedDate is not nullable.
 */
using System;

namespace CyneTro.MemoryCacheProviders.Models
{
    public class UserProfile
    {
        public Guid Id { get; set; }

        public string Email { get; set; }

        public bool IsActive { get; set; }

        public bool AutoLogin { get; set; }

        public string AccessToken { get; set; }

        public bool CanPrintMono { get; set; }

        public bool CanPrintColour { get; set; }

        public bool CanPrintFirstClass { get; set; }
        public bool CanPrintSecondClass { get; set; }
        public bool CanPrintEcoClass { get; set; }
        public bool CanPrintPriorityClass { get; set; }

        public bool PriceVisibility { get; set; }

        public DateTime UpdatedDate { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }
    }
}
