/*
 * Returns all product categories from the database, mapped to category models through the mapper
 * wrapper.
 */
using System.Collections.Generic;
using ElnoLix.BL.Mapper;
using ElnoLix.BL.Model;

namespace ElnoLix.BL.Managers
{
    public class ProductCategoryManager : BaseManager
    {
        public IEnumerable<ProductCategoryModel> GetProductCategories() =>
            ElnolixAutomapperWrapper.To<ProductCategoryModel>(DbContext.ProductCategories);
    }
}
