/*
 * Accepts a value only when its text parses as a 32-bit int, using int.TryParse's default rules.
 * Null becomes the empty string and fails, and numbers outside the int range also fail.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Photooptimizer.wizard.classes
{
    class IntegerValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string compareValue = "";
            if (value != null)
            {
                compareValue = value.ToString();
            }
            int x;
            if (int.TryParse(compareValue, out x))
            {
                return new ValidationResult(true, "");
            }
            else
            {
                return new ValidationResult(false, "Validation failed");
            }
        }
    }
}
