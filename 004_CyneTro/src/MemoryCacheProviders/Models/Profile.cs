/*
 * A named profile with a separate ProfileNovaGuidId string beside its int Id. Its declaration has
 * no IBaseModel.
 */
using System;

namespace CyneTro.MemoryCacheProviders.Models
{
    public class Profile
    {
        public int Id { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public string Name { get; set; }
        public string ProfileNovaGuidId { get; set; }
    }
}
