/*
 * Three values, 1 to 3, with no attributes; 0 matches none.
 */
namespace ElnoLix.Utilities.Enums
{
    public enum StatusTypes
    {
        Green = 1,

        Amber = 2,

        Red = 3,
    }
}
