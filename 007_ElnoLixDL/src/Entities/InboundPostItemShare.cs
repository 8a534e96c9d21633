/*
 * Records one share of an inbound post item from one user profile to another, with read state, a
 * soft-delete flag and an integer share type.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ElnoLix.DL.Entities
{
    public class InboundPostItemShare
    {
        public int Id { get; set; }
        public int InboundPostItemId { get; set; }
        public virtual InboundPostItem InboundPostItem { get; set; }
        /// <summary>
        /// Both user keys are non-nullable Guids, each tied to its own UserProfile navigation by a
        /// ForeignKey attribute, so neither the sharer nor the recipient can be null.
        /// </summary>
        public Guid SharedWithUserProfileId { get; set; }
        [ForeignKey("SharedWithUserProfileId")]
        public virtual UserProfile SharedWithUserProfile { get; set; }
        public Guid SharedByUserProfileId { get; set; }
        public bool IsRead { get; set; }
        public DateTime? ReadDateTime { get; set; }
        public bool IsDeleted { get; set; }
        public int ShareType { get; set; }
        public DateTime CreatedDate { get; set; }
        [ForeignKey("SharedByUserProfileId")]
        public virtual UserProfile SharedByUserProfile { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
