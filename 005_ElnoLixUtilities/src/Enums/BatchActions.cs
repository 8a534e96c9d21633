/*
 * Batch actions: Cut is 1, and Fulfil, which is given no value, follows as 2.
 */
namespace ElnoLix.Utilities.Enums
{
    public enum BatchActions
    {
        [System.ComponentModel.Description("Cut")]
        Cut = 1,
        [System.ComponentModel.Description("Fulfil")]
        Fulfil
    }
}
