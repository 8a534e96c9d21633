/*
 * Holds a ClientId and a serialized token string, keyed by Id.
 */
namespace ElnoLix.DL.Entities
{
    public class XeroSettings
    {
        public int Id { get; set; }
        public string ClientId { get; set; }
        public string SerializedToken { get; set; }
    }
}
