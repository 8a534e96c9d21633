using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Kind of a data-collection template field.
    /// </summary>
    public enum DataCollectionFieldTypes
    {
        Text = 1,
        Number = 2,
        PreDefinedList = 3
    }
}
