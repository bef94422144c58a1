/*
 * Decides whether a slider tick should be shown as lit. The multi-value converter takes three
 * bound values in order: the tick-enabled flag, the tick value and the slider value. Each is
 * parsed from its string form. The static helper gives the same kind of answer from typed
 * arguments and also handles a selection-range mode.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace OnboardMemoryManager.Components
{
    public class IsTickGaugeInRangeAndEnabledConverter : IMultiValueConverter
    {
        const int expectedValuesLenght = 3;
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var success = true;
            var fail = true;

            if (values.Length != expectedValuesLenght)
                return fail;

            bool isTickEnabled = false;
            double tickValue = 0;
            double sliderValue = 0;

            // The single & is used instead of &&, so all three parses run even when an earlier one
            // fails. With well-formed input, for example enabled true, tick 3 and slider 5, the
            // result is true.
            if (!(success & Boolean.TryParse(values[0].ToString(), out isTickEnabled) &
                            Double.TryParse(values[1].ToString(), out tickValue) &
                            Double.TryParse(values[2].ToString(), out sliderValue)))
                return fail;

            return isTickEnabled && sliderValue >= tickValue;
        }

        /// <summary>
        /// In selection-range mode, every tick at or below the slider is lit; otherwise only the
        /// tick equal to the slider is lit. For example, tick 3 with slider 5 gives true with a
        /// range and false without one. A disabled control never lights a tick.
        /// </summary>
        public static bool IsTickEnabled(int tickValue, int sliderValue, bool isSelectionRangeEnabled, bool isEnabled)
        {
            return isEnabled && ((sliderValue >= tickValue && isSelectionRangeEnabled) 
                            || (sliderValue == tickValue && !isSelectionRangeEnabled));
        }

        /// <summary>
        /// Conversion is one-way, so bindings using this converter cannot push values back.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
