using System.ComponentModel;

namespace ElnoLix.Utilities.Enums
{
    /// <summary>
    /// Product category of a document rule (its ProductCategoryId).
    /// </summary>
    public enum ProductCategories
    {
        [Description("Send")]
        PostalAddressFile = ProductCategoryTypes.Send,
        [Description("Receive")]
        ReceiveFile = ProductCategoryTypes.Receive,
        [Description("EasyMail")]
        EasyMail = 3
    }
}
