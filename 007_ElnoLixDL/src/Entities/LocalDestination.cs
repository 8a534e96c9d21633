/*
 * A named local destination identified by an integer id.
 */
namespace ElnoLix.DL.Entities
{
    public class LocalDestination
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
