/*
 * Holds a user's status type id, print and international posting permission flags, price
 * visibility flag and name as settable properties, with no logic of its own.
 */
using ElnoLix.Utilities;

namespace ElnoLix.CommonModels.Results
{
    public class UserPermissionLegacy
    {
        /// <summary>
        /// No range check is made here, so any integer set by callers is kept as is.
        /// </summary>
        public int UserStatusTypeId { get; set; }

        public bool CanPrintMono { get; set; }

        public bool CanPrintColour { get; set; }

        public bool CanPrintFirstClass { get; set; }

        public bool CanPrintSecondClass { get; set; }

        public bool CanPostInternational { get; set; }

        public bool PriceVisibility { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

    }
}
