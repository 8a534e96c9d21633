/*
 * Value given for one field in one document submission. It may point to a predefined value through
 * the nullable id and holds text in Value.
 */
namespace ElnoLix.DL.Entities
{
    public class DataCollectionFieldValue
    {
        public int Id { get; set; }
        public int DocumentSubmissionId { get; set; }
        public int DataCollectionFieldId { get; set; }
        public virtual DataCollectionField DataCollectionField { get; set; }
        public int? DataCollectionFieldPredefinedValueId { get; set; }
        public virtual DataCollectionFieldPredefinedValue DataCollectionFieldPredefinedValue { get; set; }
        public string Value { get; set; }
    }
}
