/*
 * A named record with BaseModel's Id and its creation and update timestamps.
 */
namespace ElnoLix.BL.Model
{
    public class OperatorModel : BaseModel
    {
        public string Name { get; set; }
    }
}
