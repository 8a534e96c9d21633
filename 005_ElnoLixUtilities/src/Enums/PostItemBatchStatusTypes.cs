/*
 * NotStarted is set to 1, so Batching is 2 and Batched is 3.
 */
namespace ElnoLix.Utilities.Enums
{
    public enum PostItemBatchStatusTypes
    {
        NotStarted = 1,
        Batching,
        Batched
    }
}
