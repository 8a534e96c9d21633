/*
 * Describes a workflow tied to a user by UserProfileId and to a FolderPath. Its recipient, side,
 * delivery and print choices are held as int type ids, and SplitPageCount is optional. As an
 * IBaseModel its Id is set by BinaryFileProvider.AddAsync.
 */
using System;

namespace CyneTro.MemoryCacheProviders.Models
{
    public class Workflow : IBaseModel
    {
        public int Id { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public Guid UserProfileId { get; set; }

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
