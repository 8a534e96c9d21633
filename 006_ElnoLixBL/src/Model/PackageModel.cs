/*
 * Models a package with a name and type id, linked to its PackageSpecModel through PackageSpecId.
 * Its other members come from BaseModel.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ElnoLix.BL.Model
{
    public class PackageModel : BaseModel
    {
        public string Name { get; set; }

        public int PackageSpecId { get; set; }

        public virtual PackageSpecModel PackageSpec { get; set; }

        public int PackageTypeId { get; set; }
    }
}
