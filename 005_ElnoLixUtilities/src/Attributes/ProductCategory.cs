/*
 * Attribute that carries one ProductCategoryTypes value, which is set once by its constructor and
 * read back through Type.
 */
using ElnoLix.Utilities.Enums;
using System;

namespace ElnoLix.Utilities.Attributes
{
    public class ProductCategory : Attribute
    {
        public ProductCategory(ProductCategoryTypes type)
        {
            this.Type = type;
        }

        public ProductCategoryTypes Type { get; private set; }
    }
}
