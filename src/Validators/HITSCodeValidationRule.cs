/*
 * Accepts input only when it is base64 whose bytes, read as UTF-8, form a non-empty run of digit
 * characters. Any other input fails with the Code_Not_Found message.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace OnboardMemoryManager.Validators
{
    /// <summary>
    /// Validation rule for HITS codes. Validates base64 encoded string containing a number.
    /// </summary>
    public class HITSCodeValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A non-string value becomes null here, which makes FromBase64String throw, and the
            // catch reports it as invalid.
            string input = value as string;

            try
            {
                byte[] data = Convert.FromBase64String(input);
                string decodedString = System.Text.Encoding.UTF8.GetString(data);

                // Check if it's not null, empty, and contains only digits
                if (!string.IsNullOrEmpty(decodedString))
                {
                    foreach (char c in decodedString)
                    {
                        // char.IsDigit accepts any Unicode decimal digit, not only 0-9. For
                        // example, "MTIz" decodes to "123" and passes.
                        if (!char.IsDigit(c))
                        {
                            return new ValidationResult(false, Properties.Resources.Code_Not_Found);
                        }
                    }
                    return ValidationResult.ValidResult;
                }
                else
                {
                    // Reached for empty input, because empty base64 decodes to zero bytes.
                    return new ValidationResult(false, Properties.Resources.Code_Not_Found);
                }
            }
            catch (Exception)
            {
                return new ValidationResult(false, Properties.Resources.Code_Not_Found);
            }
        }
    }
}
