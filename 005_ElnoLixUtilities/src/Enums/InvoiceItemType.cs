/*
 * Two invoice item kinds, implicitly numbered: PostItem is 0 and Email is 1.
 */
namespace ElnoLix.Utilities.Enums
{
    public enum InvoiceItemType
    {
        PostItem,
        Email
    }
}
