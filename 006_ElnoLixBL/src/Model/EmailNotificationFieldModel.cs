/*
 * Pairs a notification field code with a readable description.
 */
using ElnoLix.Utilities.Enums;

namespace ElnoLix.BL.Model
{
    public class EmailNotificationFieldModel
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
