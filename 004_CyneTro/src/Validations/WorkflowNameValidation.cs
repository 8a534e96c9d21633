/*
 * Validation rule that passes a name only when its own workflow manager reports it unique, and
 * otherwise fails with a fixed message.
 */
using CyneTro.BL;
using System.Globalization;
using System.Windows.Controls;

namespace CyneTro.Validations
{
    class WorkflowNameValidation : ValidationRule
    {
        readonly WorkflowManager workflowManager;
        public WorkflowNameValidation() : base()
        {
            workflowManager = new WorkflowManager();
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The value is cast, so a non-string value throws here.
            if (workflowManager.IsUnique(name: (string)value))
            {
                return new ValidationResult(true, null);
            }

            return new ValidationResult(false, "The workflow exists already.");
        }
    }
}
