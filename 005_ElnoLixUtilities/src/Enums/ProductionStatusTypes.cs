/*
 * Production stages numbered 1 to 4 with Description labels, running from NotStarted to
 * HandedOver.
 */
using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    public enum ProductionStatusTypes
    {
        [Description("Not started")]
        NotStarted = 1,

        [Description("Printed")]
        Printed = 2,

        [Description("Fulfilled")]
        Fulfilled = 3,

        [Description("Handed over")]
        HandedOver = 4,
    }
}
