/*
 * Archived batch row; it adds nothing to PostBatchBase, and ArchivedPostItem links to it by
 * PostBatchId.
 */
namespace ElnoLix.DL.Entities
{
    public class ArchivedPostBatch : PostBatchBase
    {

    }
}
