/*
 * Stored country with name, code, class string, a deletion flag, and creation and optional update
 * times.
 */
using System;

namespace ElnoLix.DL.Entities
{
    public class Country
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Class { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
