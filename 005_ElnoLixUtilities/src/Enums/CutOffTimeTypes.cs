/*
 * Cut-off time choices Early, Mid, Late and Custom, valued 1 to 4; the ordering rules among them
 * appear as texts in Messages.Errors.
 */
namespace ElnoLix.Utilities.Enums
{
    public enum CutOffTimeTypes
    {
        [System.ComponentModel.Description("Early")]
        Early = 1,
        [System.ComponentModel.Description("Mid")]
        Mid = 2,
        [System.ComponentModel.Description("Late")]
        Late = 3,
        [System.ComponentModel.Description("Custom")]
        Custom = 4
    }
}
