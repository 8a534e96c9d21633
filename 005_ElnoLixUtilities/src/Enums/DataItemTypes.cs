using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Role of a data item in match and merge.
    /// </summary>
    public enum DataItemTypes
    {
        Primary = 1,
        Secondary = 2,
        SecondaryWithoutPrimary = 3
    }
}
