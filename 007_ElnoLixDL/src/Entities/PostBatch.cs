/*
 * The concrete batch type; it adds nothing to PostBatchBase.
 */
namespace ElnoLix.DL.Entities
{
    public class PostBatch : PostBatchBase
    {

    }
}
