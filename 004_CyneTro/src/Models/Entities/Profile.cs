/*
 * Named profile row on the shared base, with a string identifier.
 */
namespace CyneTro.Models.Entities
{
    class Profile : BaseEntity
    {
        public string Name { get; set; }
        public string ProfileNovaGuidId { get; set; }
    }
}
