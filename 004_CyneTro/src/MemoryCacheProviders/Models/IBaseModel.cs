/*
 * Gives models a common settable integer identifier.
 */
namespace CyneTro.MemoryCacheProviders.Models
{
    public interface IBaseModel
    {
        int Id { get; set; }
    }
}
