/*
 * Exposes one read-only PlaceholderName string that each implementer must provide.
 */
namespace ElnoLix.BL.Model.Contracts
{
    public interface IMergePlaceholder
    {
        string PlaceholderName { get; }
    }
}
