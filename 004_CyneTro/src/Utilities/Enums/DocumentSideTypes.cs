/*
 * Single or double sided, numbered from 1, with Description display text.
 */
using System.ComponentModel;

namespace CyneTro.Utilities.Enums
{
    public enum DocumentSideTypes
    {
        [Description("Single sided")]
        SingleSided = 1,
        [Description("Double sided")]
        DoubleSided = 2
    }
}
