/*
 * Names one document rule type and links it to a product category.
 */
namespace ElnoLix.BL.Model
{
    public class DocumentRuleTypeModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public ProductCategoryModel ProductCategory { get; set; }
    }
}
