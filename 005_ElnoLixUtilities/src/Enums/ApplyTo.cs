/*
 * Scope choices for what a setting applies to, numbered 1 to 4, each with Display and Description
 * labels.
 */
namespace ElnoLix.Utilities.Enums
{
    public enum ApplyTo
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "All")]
        [System.ComponentModel.Description("All")]
        All = 1,
        /// <summary>
        /// The member is named Some, but both of its labels read "Individuals", so a lookup by
        /// label and a lookup by name use different words.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Individuals")]
        [System.ComponentModel.Description("Individuals")]
        Some = 2,
        [System.ComponentModel.DataAnnotations.Display(Name = "Departments")]
        [System.ComponentModel.Description("Departments")]
        Departments = 3,
        [System.ComponentModel.DataAnnotations.Display(Name = "Teams")]
        [System.ComponentModel.Description("Teams")]
        Teams = 4

    }
}
