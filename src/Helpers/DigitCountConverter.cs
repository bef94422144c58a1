/*
 * One-way binding converter that returns how many digits the integer part of a number has. It
 * returns 3 when the value is null, cannot be parsed, or is below 1 in magnitude.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace OnboardMemoryManager.Helpers
{
    public class DigitCountConverter : IValueConverter
    {
        private const int FallbackDigitCount = 3;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double numericValue;
            // Parsing uses the binding's culture, so decimal and group separators follow it.
            if (value == null || !double.TryParse(value.ToString(), NumberStyles.Any, culture, out numericValue))
            {
                return FallbackDigitCount;
            }

            // The cast truncates, so −12.7 gives 12 and therefore 2 digits.
            long digits = (long)Math.Abs(numericValue);
            if (digits == 0)
            {
                return FallbackDigitCount;
            }

            return digits.ToString(CultureInfo.InvariantCulture).Length;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
