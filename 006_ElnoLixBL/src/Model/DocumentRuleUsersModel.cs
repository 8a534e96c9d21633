/*
 * Pairs a user Guid with that user's profile model for rule targeting.
 */
using System;

namespace ElnoLix.BL.Model
{
    public class DocumentRuleUsersModel
    {
        public Guid UserId { get; set; }
        public UserProfileModel UserProfile { get; set; }
    }
}
