/*
 * Stored domain name, one per row, with its id.
 */
namespace ElnoLix.DL.Entities
{
    public class ConsumerEmailDomain
    {
        public int Id { get; set; }
        public string DomainName { get; set; }
    }
}
