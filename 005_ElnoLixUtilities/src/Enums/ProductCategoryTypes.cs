/*
 * Three product categories, explicitly 1 to 3, so the default value 0 matches none.
 */
namespace ElnoLix.Utilities.Enums
{
    public enum ProductCategoryTypes
    {
        Send = 1,
        Receive = 2,
        EasyMail = 3
    }
}
