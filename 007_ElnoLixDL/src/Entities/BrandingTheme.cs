/*
 * Stored named theme with an active flag and an external string id.
 */
namespace ElnoLix.DL.Entities
{
    public class BrandingTheme
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public string XeroID { get; set; }
    }
}
