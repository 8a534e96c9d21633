/*
 * Workflow settings owned by one user. They hold a name, a folder path, type ids, an optional
 * split page count, a validity flag and a tag.
 */
using System.ComponentModel.DataAnnotations.Schema;
namespace CyneTro.Models.Entities
{
    class Workflow : BaseEntity
    {
        /// <summary>
        /// Links UserProfileId to the UserProfile navigation. Because the int is not nullable,
        /// every workflow needs an owner.
        /// </summary>
        [ForeignKey("UserProfile")]
        public int UserProfileId { get; set; }
        public virtual UserProfile UserProfile { get; set; }
        public string Name { get; set; }
        public string FolderPath { get; set; }
        public int DocumentRecipientTypeId { get; set; }
        public int? SplitPageCount { get; set; }
        public int DocumentSideTypeId { get; set; }
        public int DeliveryTypeId { get; set; }
        public int PrintTypeId { get; set; }
        public bool IsValid { get; set; }
        public string Tag { get; set; }
    }
}
