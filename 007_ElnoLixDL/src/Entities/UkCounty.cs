/*
 * A county name keyed by integer Id.
 */
namespace ElnoLix.DL.Entities
{
    public class UkCounty
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
