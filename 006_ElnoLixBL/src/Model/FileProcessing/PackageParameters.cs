/*
 * Gives a package reference for file processing: its id, name, type id and the Permission entity
 * from the data layer.
 */
using ElnoLix.DL.Entities;

namespace ElnoLix.BL.Model.FileProcessing
{
    public class PackageParameters
    {
        public int Id
        {
            get; set;
        }

        public string Name
        {
            get; set;
        }

        public Permission Permission { get; set; }

        public int PackageTypeId { get; set; }
    }
}
