/*
 * Stored row with an id only; the context exposes it as BatchActions.
 */
namespace ElnoLix.DL.Entities
{
    public class BatchAction
    {
        public int Id { get; set; }
    }
}
