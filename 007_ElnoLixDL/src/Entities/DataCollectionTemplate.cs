/*
 * Stored template of one organization, holding its fields through DataCollectionFields.
 */
using System.Collections.Generic;

namespace ElnoLix.DL.Entities
{
    public class DataCollectionTemplate
    {
        public int Id { get; set; }
        public int OrganizationId { get; set; }
        public virtual ICollection<DataCollectionField> DataCollectionFields { get; set; }
    }
}
