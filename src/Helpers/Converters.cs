using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using OnboardMemoryManager.Properties;

namespace OnboardMemoryManager.Helpers
{
    /// <summary>
    /// This converter adds a specific Color-Brush to an DPI image icon depending on its int value.
    /// Value: Expected Datatype is System.Int32.
    /// Parameter: Expected Datatype is the specific DrawingImage (icon) as DrawingImage.
    /// </summary>
    public class DpiIconOrderConverter : IValueConverter
    {
        /// <summary>
        /// Returns a recoloured copy of the DrawingImage passed as the parameter, or null when the
        /// parameter is not a DrawingImage. The value is a zero-based DPI level index.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter == null || !(parameter is DrawingImage))
                return null;

            //Get the specific DrawingImage/icon
            var iconImage = (parameter as DrawingImage).Clone();

            //If the value is null then return the DrawingImage without an additional ColorBrush
            if (value == null)
                return iconImage;

            // Stays null for any index outside 0..4, so the icon is returned unchanged.
            object ColorBrush = null;
            //Get the item number out of dpi value 
            var itemNo = (int)value + 1;
            // The index is zero-based, so a value of 0 selects "ColorBrush.Dpi.First" and 4
            // selects "ColorBrush.Dpi.Fifth".
            switch (itemNo)
            {
                case 1:
                    ColorBrush = Application.Current.FindResource("ColorBrush.Dpi.First");
                    break;

                case 2:
                    ColorBrush = Application.Current.FindResource("ColorBrush.Dpi.Second");
                    break;

                case 3:
                    ColorBrush = Application.Current.FindResource("ColorBrush.Dpi.Third");
                    break;

                case 4:
                    ColorBrush = Application.Current.FindResource("ColorBrush.Dpi.Fourth");
                    break;

                case 5:
                    ColorBrush = Application.Current.FindResource("ColorBrush.Dpi.Fifth");
                    break;
            }

            //If the ColorBrush is not type of SolidColorBrush, then return the DPI image without an ColorBrush
            if (!(ColorBrush is SolidColorBrush))
                return iconImage;

            //Adding SolidColorBrush to the GeometryDrawing
            var colorBrush = ColorBrush as SolidColorBrush;
            //Get GemoetryDrawing from iconImage. The GeometryDrawing contains the colorBrush to set a color inside the path in the DrawingImage 
            var drawing = iconImage.Drawing as GeometryDrawing;
            //Adding the color brush to the drawing.
            drawing.Brush = colorBrush;

            // The caller receives the clone, never the resource passed in.
            return iconImage;
        }

        /// <summary>
        /// One-way only; the icon cannot be turned back into a level.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Converter to be used to display numbers in numeric text box fields, or show "-" when there is no value.
    /// The first value tells whether the number is viewable; if it is not, the converter parameter text is shown instead.
    /// </summary>
    public class ConditionalNumericDisplayOverrideConverter : IMultiValueConverter
    {
        /// <summary>
        /// values[0] is the visibility flag and values[1] is the number. With fewer than two
        /// values, "-" is shown.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            const string DefaultValue = "-";

            if (values == null || 2 > values.Length)
            {
                return DefaultValue;
            }

            // A missing or non-bool flag counts as viewable, so the number still shows when only
            // the second binding resolves.
            bool isViewable = true;
            if (values[0] != null && values[0] is bool)
            {
                isViewable = (bool)values[0];
            }

            if (isViewable)
            {
                if (values[1] != null)
                {
                    // A viewable but null number falls through to "-".
                    return values[1].ToString();
                }
            }
            else
            {
                // A hidden number shows the parameter text. An empty or missing parameter falls
                // back to "-".
                if (parameter != null && !string.IsNullOrEmpty(parameter.ToString()))
                {
                    return parameter.ToString();
                }
            }

            return DefaultValue;
        }

        /// <summary>
        /// One-way only; the display text is not parsed back into the sources.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// This _converter handles minumum values from TextBoxes.
    /// Binding.DoNothing values are used to reconstruct the multiple value inputs, with fallback for the case in which
    /// all of the supporting _converter bindings are lost.
    /// </summary>
    public class MinimumValueDisplayOverrideConverter : IMultiValueConverter
    {
        /// <summary>
        /// values holds the memory text, the input value and the actual value. An optional fourth
        /// entry is the mixed-value flag.
        /// </summary>
        private const int expectedValuesLength = 3;
        private const int hasMixedValueIndex = 3;
        private const int actualValueIndex = 2;
        public const string MixedValueDisplay = "-";

        /// <summary>
        /// Returns "N/A" when there are too few values or either number fails to parse, and "-"
        /// when the values are mixed.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool valueIsNumeral = true;
            string sMinimumValue = "N/A";

            if (values.Length < expectedValuesLength)
            {
                return sMinimumValue;
            }

            // This is the state ConvertBack leaves: only the actual value was written back. The
            // first two are Binding.DoNothing, so that value is shown directly.
            if (values[0] == Binding.DoNothing && values[1] == Binding.DoNothing && values[actualValueIndex] != Binding.DoNothing)
            {
                return values[actualValueIndex].ToString();
            }

            string sMemoryValue = "";
            double inputValue = 0;
            double actualValue = 0;

            sMemoryValue = values[0]?.ToString();

            // A non-short-circuit & is used, so both parses always run. Either failure makes the
            // whole result "N/A".
            valueIsNumeral = valueIsNumeral & double.TryParse(values[1].ToString(), out inputValue);
            valueIsNumeral = valueIsNumeral & double.TryParse(values[actualValueIndex].ToString(), out actualValue);

            if (!valueIsNumeral)
                return sMinimumValue;

            // Checked only after both numbers parse, so unparsable input shows "N/A" even when the
            // values are mixed.
            if (HasMixedValue(values))
            {
                return MixedValueDisplay;
            }

            // The memory text is shown only when input and actual agree. For example, memory
            // "800", input 800 and actual 800 show "800", while actual 400 shows "400".
            if (string.IsNullOrEmpty(sMemoryValue) || actualValue != inputValue)
            {
                sMinimumValue = actualValue.ToString();
            }
            else
            {  // is only a single and valid minimum memory version, therefore show it
                sMinimumValue = sMemoryValue;
            }

            return sMinimumValue;
        }

        /// <summary>
        /// The fourth value is optional. A missing or non-bool entry means the values are not
        /// mixed.
        /// </summary>
        private static bool HasMixedValue(object[] values)
        {
            return values.Length > hasMixedValueIndex && values[hasMixedValueIndex] is bool && (bool)values[hasMixedValueIndex];
        }

        /// <summary>
        /// Every target is left as Binding.DoNothing except the actual value, so only that source
        /// is updated. Text that does not parse leaves all sources untouched.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            object[] values = new object[targetTypes.Length];

            for (int index = 0; index < values.Length; index++)
            {
                values[index] = Binding.DoNothing;
            }

            double minimumValue;
            if (double.TryParse(value as string, out minimumValue))
            {
                values[actualValueIndex] = minimumValue;
            }

            return values;
        }
    }

    /// <summary>
    /// Attached property that moves keyboard focus off an input when the user clicks elsewhere on
    /// the element.
    /// </summary>
    public static class FocusBehavior
    {
        public static bool GetClearFocusOnClick(DependencyObject obj)
        {
            return (bool)obj.GetValue(ClearFocusOnClickProperty);
        }

        public static void SetClearFocusOnClick(DependencyObject obj, bool value)
        {
            obj.SetValue(ClearFocusOnClickProperty, value);
        }

        /// <summary>
        /// Defaults to false, so nothing is hooked until the property is set to true.
        /// </summary>
        public static readonly DependencyProperty ClearFocusOnClickProperty = DependencyProperty.RegisterAttached("ClearFocusOnClick", typeof(bool), typeof(FocusBehavior), new UIPropertyMetadata(false, OnClearFocusOnClickChanged));

        /// <summary>
        /// Subscribes or unsubscribes according to the new value. WPF raises this only when the
        /// value actually changes, so the handler is not added twice. Non-UIElements are ignored.
        /// </summary>
        private static void OnClearFocusOnClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            if (element == null)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                element.PreviewMouseDown += Element_PreviewMouseDown;
            }
            else
            {
                element.PreviewMouseDown -= Element_PreviewMouseDown;
            }
        }

        /// <summary>
        /// Runs on the preview (tunnelling) pass, so focus is moved before the clicked child
        /// handles the press.
        /// </summary>
        private static void Element_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks that land in a TextBox are left alone so the box can still take focus for
            // editing.
            if (e.OriginalSource is System.Windows.Controls.TextBox)
            {
                return;
            }

            UIElement element = sender as UIElement;
            // Focusing the host element pulls focus out of the child input. If the host cannot
            // take focus, keyboard focus is cleared entirely.
            if (element != null && element.Focusable)
            {
                element.Focus();
            }
            else
            {
                Keyboard.ClearFocus();
            }
        }
    }

}
