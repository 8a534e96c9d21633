/*
 * Ties a Group and Role pair to a collection of MenuItem rows that EF can load lazily.
 */
using System.Collections.Generic;

namespace ElnoLix.DL.Entities
{
    public class SiteMenuItem
    {
        public int Id { get; set; }
        public string Group { get; set; }
        public string Role { get; set; }
        public virtual ICollection<MenuItem> MenuItems { get; set; }
    }
}
