/*
 * Stored rule type with a name, an enabled flag and an optional product category.
 */
namespace ElnoLix.DL.Entities
{
    public class DocumentRuleType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public int? ProductCategoryId { get; set; }
        public virtual ProductCategory ProductCategory { get; set; }
    }
}
