/*
 * A product category with an integer id and a name.
 */
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Model
{
    public class ProductCategoryModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
