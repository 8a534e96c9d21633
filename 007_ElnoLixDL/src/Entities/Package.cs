/*
 * A pricing package linking a PackageSpec and a Permission by non-nullable integer keys, with a
 * package type id and an optional account number it is customised for.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class Package
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int PackageTypeId { get; set; }
        public int PackageSpecId { get; set; }
        public virtual PackageSpec PackageSpec { get; set; }
        public int PermissionId { get; set; }
        public virtual Permission Permission { get; set; }
        public string CustomisedForAccountNumber { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
