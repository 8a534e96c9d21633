/*
 * A named status that RoyalMailManifest references through StatusId.
 */
namespace ElnoLix.DL.Entities
{
    public class RoyalMailManifestStatus
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
