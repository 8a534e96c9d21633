/*
 * Stored city with its name, an ASCII form and a country navigation.
 */
namespace ElnoLix.DL.Entities
{
    public class City
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string NameAscii { get; set; }
        public virtual Country Country { get; set; }
    }
}
