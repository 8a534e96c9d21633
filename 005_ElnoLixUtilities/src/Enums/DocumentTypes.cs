using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Kind of document in a post batch (DocumentTypeId).
    /// </summary>
    public enum DocumentTypes
    {
        [Description("Postcard")]
        Postcard = 1,
        [Description("Tri-fold")]
        TriFold = 2,
        [Description("Letter")]
        Letter = 3,
        [Description("Mixed")]
        Mixed = 4,
        [Description("Email")]
        Email = 5,
        [Description("Text message")]
        TextMessage = 6
    }

    /// <summary>
    /// Outcome of an address check.
    /// </summary>
    public enum AddressVerifyType
    {
        NoMatch = 1
    }
}
