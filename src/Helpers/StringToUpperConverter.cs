using System;
using System.Globalization;
using System.Windows.Data;

namespace OnboardMemoryManager.Helpers
{
    public class StringToUpperConverter : IValueConverter
    {
        /// <summary>
        /// Upper-cases the value's text in the binding's culture; null stays null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString().ToUpper(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
