/*
 * One ordered entry pairing a job ID with a quantity, plus BaseModel fields.
 */
namespace ElnoLix.BL.Model
{
    public class QuantityConfigModel : BaseModel
    {
        public int Order { get; set; }
        public string JobID { get; set; }
        public int Quantity { get; set; }
    }
}
