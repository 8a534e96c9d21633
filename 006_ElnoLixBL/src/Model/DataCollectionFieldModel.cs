/*
 * Describes one data collection field by its type, its owning template id and optional minimum and
 * maximum lengths, along with its predefined values. PredefinedValuesModel pairs a string Id with
 * a value.
 */
using System.Collections.Generic;
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Model
{
    public class DataCollectionFieldModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DataCollectionFieldTypes TypeId { get; set; }
        public int DataCollectionTemplateId { get; set; }
        /// <summary>
        /// Both bounds are nullable, so either can be left unset on its own.
        /// </summary>
        public int? MinLength { get; set; }
        public int? MaxLength { get; set; }
        public virtual IEnumerable<PredefinedValuesModel> PredefinedValues { get; set; }
    }

    public class PredefinedValuesModel
    {
        public string Id { get; set; }
        public string Value { get; set; }
    }
}
