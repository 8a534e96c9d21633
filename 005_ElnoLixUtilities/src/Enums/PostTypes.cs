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
}
