/*
 * Holds six yes/no flags, one per print colour and per postal class; each is false until it is
 * set.
 */
namespace CyneTro.Models
{
    public class PermissionModel
    {
        #region Public Properties
        public bool CanPrintMono { get; set; }
        public bool CanPrintColour { get; set; }
        public bool CanPrintFirstClass { get; set; }
        public bool CanPrintSecondClass { get; set; }
        public bool CanPrintEcoClass { get; set; }
        public bool CanPrintPriorityClass { get; set; }
        #endregion Public Properties
    }
}
