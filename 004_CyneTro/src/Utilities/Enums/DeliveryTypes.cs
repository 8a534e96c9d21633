/*
 * Delivery classes numbered from 1, each with Description display text.
 */
using System.ComponentModel;

namespace CyneTro.Utilities.Enums
{
    public enum DeliveryTypes
    {
        [Description("First Class")]
        FirstClass = 1,
        [Description("Second Class")]
        SecondClass = 2
    }
}
