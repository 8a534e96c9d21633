/*
 * Create, update and delete action values, explicitly numbered 1 to 3, each with matching
 * Description text.
 */
namespace ElnoLix.Utilities.Enums
{
    public enum ActionTypes
    {
        [System.ComponentModel.Description("Create")]
        Create = 1,
        [System.ComponentModel.Description("Update")]
        Update = 2,
        [System.ComponentModel.Description("Delete")]
        Delete = 3
    }
}
