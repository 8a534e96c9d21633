/*
 * Text alignment options that carry both Display and Description names.
 */
namespace ElnoLix.Utilities.Enums
{
    public enum Alignments
    {
        /// <summary>
        /// No values are given, so LEFT is 0, CENTER is 1 and RIGHT is 2, and an unset field
        /// defaults to LEFT.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Left")]
        [System.ComponentModel.Description("Left")]
        LEFT,
        [System.ComponentModel.DataAnnotations.Display(Name = "Center")]
        [System.ComponentModel.Description("Center")]
        CENTER,
        [System.ComponentModel.DataAnnotations.Display(Name = "Right")]
        [System.ComponentModel.Description("Right")]
        RIGHT,
    }
}
