/*
 * Records one share of an inbound post item from one user profile to another, with read state and
 * time, a deletion flag and a numeric share type.
 */
using System;

namespace ElnoLix.BL.Model
{
    public class InboundPostItemShareModel : BaseModel
    {
        public int InboundPostItemId { get; set; }
        public InboundPostItemModel InboundPostItem { get; set; }
        public Guid SharedWithUserProfileId { get; set; }
        public UserProfileModel SharedWithUserProfile { get; set; }
        public Guid SharedByUserProfileId { get; set; }
        public UserProfileModel SharedByUserProfile { get; set; }
        public bool IsRead { get; set; }
        public DateTime? ReadDateTime { get; set; }
        public bool IsDeleted { get; set; }
        public int ShareType { get; set; }
    }
}
