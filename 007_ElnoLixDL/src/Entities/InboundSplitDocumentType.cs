/*
 * A named type that an InboundPostSplitItem may reference by id.
 */
namespace ElnoLix.DL.Entities
{
    public class InboundSplitDocumentType
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
