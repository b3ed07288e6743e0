/*
 * Rejects null and any value whose ToString() gives the empty string. Everything else passes,
 * including text made only of spaces. Every result has an empty message.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Photooptimizer.wizard.classes
{
    class EmptyStringValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
            {
                return new ValidationResult(false, "");
            }
            if (value.ToString().Equals(""))
            {
                return new ValidationResult(false, "");
            }
            return new ValidationResult(true, "");
        }
    }
}
