/*
 * Stored row with an id only; the context exposes it as BatchStatuses.
 */
namespace ElnoLix.DL.Entities
{
    public class BatchStatus
    {
        public int Id { get; set; }
    }
}
