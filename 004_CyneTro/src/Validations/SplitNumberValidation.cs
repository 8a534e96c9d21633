/*
 * Validation rule that accepts every value, returning a valid result with no error content.
 */
using System.Globalization;
using System.Windows.Controls;

namespace CyneTro.Validations
{
    class SplitNumberValidation : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return new ValidationResult(true, null);
        }
    }
}
