/*
 * A named menu entry with a sort order, a site menu id and a link.
 */
namespace ElnoLix.DL.Entities
{
    public class MenuItem
    {
        public int Id { get; set; }
        public int Order { get; set; }
        public string Name { get; set; }
        public string SiteMenuId { get; set; }
        public string SiteMenuLink { get; set; }
    }
}
