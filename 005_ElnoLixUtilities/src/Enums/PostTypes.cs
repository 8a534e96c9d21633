using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Kind of a document submission (its TypeId).
    /// </summary>
    public enum PostTypes
    {
        Regular = 1,
        Split = 2,
        Merge = 3
    }

    /// <summary>
    /// The submission kinds under the name the managers use.
    /// </summary>
    public enum DocumentSubmissionTypes
    {
        Regular = PostTypes.Regular,
        Split = PostTypes.Split,
        Merge = PostTypes.Merge
    }
}
