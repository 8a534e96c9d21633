/*
 * A model type with no members; its instances carry no data.
 */
namespace ElnoLix.BL.Model
{
    public class AddressErrorModel
    {
    }
}
