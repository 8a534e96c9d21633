/*
 * Declares a model type without members, so instances hold no data.
 */
namespace ElnoLix.BL.Model
{
    public class AddressModel
    {
    }
}
