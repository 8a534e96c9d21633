/*
 * Two kinds of email; EmailToLetter is 0, which is also the default value.
 */
namespace ElnoLix.Utilities.Enums
{
    public enum EmailTypes
    {
        EmailToLetter = 0,
        SimpleEmail = 1
    }
}
