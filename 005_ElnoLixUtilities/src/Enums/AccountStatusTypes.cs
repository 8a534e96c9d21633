/*
 * Account status values numbered from 1, Active through Suspended, each with its display
 * Description.
 */
namespace ElnoLix.Utilities.Enums
{
    public enum AccountStatusTypes
    {
        [System.ComponentModel.Description("Active")]
        Active = 1,
        [System.ComponentModel.Description("Inactive")]
        Inactive,
        [System.ComponentModel.Description("Suspended")]
        Suspended
    }
}
