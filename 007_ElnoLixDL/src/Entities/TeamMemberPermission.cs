/*
 * Complex type: EF stores its two flags as columns of its owner's table.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ElnoLix.DL.Entities
{
    [ComplexType]
    public class TeamMemberPermission
    {
        public bool ViewItems { get; set; }
        public bool RecallItems { get; set; }
    }
}
