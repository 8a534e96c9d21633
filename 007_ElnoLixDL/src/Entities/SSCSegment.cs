/*
 * Pairs an SSC value with a WhistlDepotSegment value, keyed by integer Id.
 */
namespace ElnoLix.DL.Entities
{
    public class SSCSegment
    {
        public int Id { get; set; }
        public string SSC { get; set; }
        public string WhistlDepotSegment { get; set; }
    }
}
