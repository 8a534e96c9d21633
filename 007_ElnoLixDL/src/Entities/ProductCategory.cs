/*
 * A named product category identified by an integer id.
 */
namespace ElnoLix.DL.Entities
{
    public class ProductCategory
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
