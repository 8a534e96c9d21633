/*
 * Models a menu entry whose equality compares name, menu id and link with ordinal string
 * comparison. The hash is built from the same three values, so generic sets and dictionaries can
 * use it as a key.
 */
using System;

namespace ElnoLix.BL.Model
{
    public class MenuItemModel : IEquatable<MenuItemModel>
    {
        public string Name { get; set; }
        public string SiteMenuId { get; set; }
        public string SiteMenuLink { get; set; }
        public bool Equals(MenuItemModel other)
        {
            if (SiteMenuLink != other.SiteMenuLink)
            {
                return false;
            }
            if (Name != other.Name)
            {
                return false;
            }
            if (SiteMenuId != other.SiteMenuId)
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int SiteMenuLinkHash = SiteMenuLink.GetHashCode();
            int SiteMenuIdHash = SiteMenuId.GetHashCode();
            int NameHash = Name.GetHashCode();

            // XOR combines the three hashes. Items that are equal get equal hashes because Equals
            // checks the same fields.
            return SiteMenuLinkHash ^ SiteMenuIdHash ^ NameHash;
        }
    }
}
