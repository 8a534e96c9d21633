/*
 * Stored batch with name, code, status id, sorting and other flags, a quantity, an optional
 * creator and a creation time.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ElnoLix.DL.Entities
{
    public class Batch
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string BatchCode { get; set; }
        public int StatusId { get; set; }
        public bool IsSorted { get; set; }
        public bool IsFastrack { get; set; }
        public bool IsBatching { get; set; }
        public bool ApplyDefaultQuantity { get; set; }
        public int Quantity { get; set; }
        public Guid? CreatedByUserProfileId { get; set; }
        /// <summary>
        /// The attribute ties the navigation to CreatedByUserProfileId. Because that Guid is
        /// nullable, a batch may have no creator.
        /// </summary>
        [ForeignKey("CreatedByUserProfileId")]
        public virtual UserProfile CreatedByUserProfile { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
