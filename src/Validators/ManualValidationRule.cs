/*
 * A WPF validation rule that fails with the Code_Not_Found message while its wrapper's HasError
 * flag is true. It passes when no wrapper is set or the flag is false.
 */
using System.Globalization;
using System.Windows.Controls;

namespace OnboardMemoryManager.Validators
{
    public class ManualValidationRule : ValidationRule
    {
        public ManualValidationWrapper ErrorWrapper { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (ErrorWrapper != null && ErrorWrapper.HasError)
            {
                return new ValidationResult(false, Properties.Resources.Code_Not_Found);
            }
            else
            {
                return ValidationResult.ValidResult;
            }
        }
    }
}
