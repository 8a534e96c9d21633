/*
 * Maps an old SSCResidue value to its new value, keyed by Id.
 */
namespace ElnoLix.DL.Entities
{
    public class SSCResidueConvert
    {
        public int Id { get; set; }
        public string SSCResidueOld { get; set; }
        public string SSCResidueNew { get; set; }
    }
}
