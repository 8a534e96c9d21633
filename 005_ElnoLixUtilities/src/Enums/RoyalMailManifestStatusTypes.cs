/*
 * Manifest states: Open is 1 and Confirmed is 2, so the default value 0 matches neither.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum RoyalMailManifestStatusTypes
    {
        [Description("Open")]
        Open = 1,

        [Description("Confirmed")]
        Confirmed = 2
    }
}
