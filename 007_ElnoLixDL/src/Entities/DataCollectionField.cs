/*
 * Stored field of a template, with a name, a type id and its predefined values, which are linked
 * back by DataCollectionFieldId.
 */
using System.Collections.Generic;

namespace ElnoLix.DL.Entities
{
    public class DataCollectionField
    {
        public int Id { get; set; }
        public int DataCollectionTemplateId { get; set; }
        public string Name { get; set; }
        public int TypeId { get; set; }
        public virtual ICollection<DataCollectionFieldPredefinedValue> PredefinedValues { get; set; }
    }
}
