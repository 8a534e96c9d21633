/*
 * Auto top-up failure reasons numbered 1 to 3: authentication required, insufficient funds, and
 * Unknown, each with a Description.
 */
namespace ElnoLix.Utilities.Enums
{
    public enum AutoTopUpFailureTypes
    {
        [System.ComponentModel.Description("Authentication Required")]
        AuthenticationRequired = 1,
        [System.ComponentModel.Description("Insufficient Funds")]
        InsufficientFunds = 2,
        [System.ComponentModel.Description("Unknown")]
        Unknown = 3

    }
}
