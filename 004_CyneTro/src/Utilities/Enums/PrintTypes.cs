/*
 * Colour or mono, numbered from 1, with Description display text.
 */
using System.ComponentModel;

namespace CyneTro.Utilities.Enums
{
    public enum PrintTypes
    {
        [Description("Colour")]
        Colour = 1,
        [Description("Black and white")]
        Mono = 2
    }
}
