/*
 * Pairs an OutCode with an SSC value, keyed by integer Id.
 */
namespace ElnoLix.DL.Entities
{
    public class Sorta
    {
        public int Id { get; set; }
        public string OutCode { get; set; }
        public string SSC { get; set; }
    }
}
