/*
 * One predefined value of a field, tied to it by DataCollectionFieldId.
 */
namespace ElnoLix.DL.Entities
{
    public class DataCollectionFieldPredefinedValue
    {
        public int Id { get; set; }
        public int DataCollectionFieldId { get; set; }
        public string Value { get; set; }
    }
}
