/*
 * An entity with only an integer identifier and no other data.
 */
namespace ElnoLix.DL.Entities
{
    public class Equipment
    {
        public int Id { get; set; }
    }
}
