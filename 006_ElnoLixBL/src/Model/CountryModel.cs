/*
 * Country record with name, Class and code strings, inheriting BaseModel.
 */
using System.ComponentModel.DataAnnotations;

namespace ElnoLix.BL.Model
{
    public class CountryModel : BaseModel
    {
        public string Name { get; set; }
        public string Class { get; set; }
        public string Code { get; set; }
    }
}
