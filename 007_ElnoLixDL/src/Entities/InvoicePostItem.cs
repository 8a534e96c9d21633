/*
 * Links an invoice to a post item, by a nullable live or archived item key.
 */
namespace ElnoLix.DL.Entities
{
    public class InvoicePostItem
    {
        public int Id { get; set; }
        public int InvoiceId { get; set; }
        public int? PostItemId { get; set; }
        public int? ArchivedPostItemId { get; set; }
    }
}
