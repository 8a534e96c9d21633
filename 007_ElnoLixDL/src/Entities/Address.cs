/*
 * Empty class with no members; it carries no data.
 */
namespace ElnoLix.DL.Entities
{
    public class Address
    {
    }
}
