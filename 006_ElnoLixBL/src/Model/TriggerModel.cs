/*
 * Models a named trigger with the operators it offers and its product category.
 */
using System.Collections.Generic;

namespace ElnoLix.BL.Model
{
    public class TriggerModel : BaseModel
    {
        public string Name { get; set; }

        public List<OperatorModel> Operators { get; set; }

        public ProductCategoryModel ProductCategory { get; set; }
    }
}
