/*
 * Computes, for each tick of a custom slider, whether it is enabled, whether it is visible and how
 * tall it is, and keeps the list of ticks the template draws. Each converter turns its inputs into
 * strings and parses them back. A wrong input count or a failed parse returns a fixed fallback:
 * Visible, true or 16. TickVisibilityConverter reuses the enabled rule from
 * IsTickEnabledConverter, so the two stay consistent. AdvancedTickSlider rebuilds its tick
 * collection on load and whenever TickFrequency, Minimum or Maximum changes.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows;

namespace OnboardMemoryManager.Components
{
    public class TickVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// The inputs, in order, are tick value, slider value, selection-range flag, tick-enabled
        /// flag, TickPlacement and enabled flag.
        /// </summary>
        private const int expectedValuesLength = 6;

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Assume parameters are correct
            Visibility result = Visibility.Visible;
            // A binding with the wrong number of inputs leaves the tick visible.
            if (values.Length != expectedValuesLength)
            {
                return result;
            }

            double tickValue = 0;
            double sliderValue = 0;
            bool isSelectionRangeEnabled = true;
            bool isTickEnabled = true;
            System.Windows.Controls.Primitives.TickPlacement sliderTickPlacement = System.Windows.Controls.Primitives.TickPlacement.None;
            bool isEnabled = true;
            bool success = true;

            success &= double.TryParse(values[0].ToString(), out tickValue);
            success &= double.TryParse(values[1].ToString(), out sliderValue);
            success &= bool.TryParse(values[2].ToString(), out isSelectionRangeEnabled);
            success &= bool.TryParse(values[3].ToString(), out isTickEnabled);
            if (values[4] is System.Windows.Controls.Primitives.TickPlacement)
            {
                // Cannot use as/is syntax
                sliderTickPlacement = (System.Windows.Controls.Primitives.TickPlacement)values[4];
            }
            else
            {
                success = false;
            }
            success &= bool.TryParse(values[5].ToString(), out isEnabled);

            if (!success)
            {
                return result;
            }

            // The tick is hidden only when it is not enabled and the slider has no built-in tick
            // placement. Example: value 3, tick 5, range on gives not enabled, so with placement
            // None the result is Hidden. Hidden keeps the tick's layout space.
            if (!IsTickEnabledConverter.IsTickEnabled(tickValue, sliderValue, isSelectionRangeEnabled, isTickEnabled) &&
                sliderTickPlacement == System.Windows.Controls.Primitives.TickPlacement.None)
            {
                result = Visibility.Hidden;
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    public class IsTickEnabledConverter : IMultiValueConverter
    {
        /// <summary>
        /// The inputs, in order, are tick value, slider value, selection-range flag and
        /// tick-enabled flag.
        /// </summary>
        private const int expectedValuesLength = 4;

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool result = true;
            // Assume parameters are correct
            bool isEnabled = true;
            // A wrong input count or a failed parse reports the tick as enabled.
            if (values.Length != expectedValuesLength)
            {
                return isEnabled;
            }

            double tickValue = 0;
            double sliderValue = 0;
            bool isSelectionRangeEnabled = false;
            bool isTickEnabled = false;
            result &= double.TryParse(values[0].ToString(), out tickValue);
            result &= double.TryParse(values[1].ToString(), out sliderValue);
            result &= bool.TryParse(values[2].ToString(), out isSelectionRangeEnabled);
            result &= bool.TryParse(values[3].ToString(), out isTickEnabled);

            if (!result)
            {
                return isEnabled;
            }

            return IsTickEnabled(tickValue, sliderValue, isSelectionRangeEnabled, isTickEnabled);
        }

        /// <summary>
        /// With a selection range, every tick at or below the slider value is enabled; without one,
        /// only the tick exactly equal to it. Example: at value 4, ticks 2 and 4 are enabled with a
        /// range, but only tick 4 without one. Doubles are compared exactly.
        /// </summary>
        public static bool IsTickEnabled(double tickValue, double sliderValue, bool isSelectionRangeEnabled, bool isEnabled)
        {
            return isEnabled && ((sliderValue >= tickValue && isSelectionRangeEnabled) ||
                (sliderValue == tickValue && !isSelectionRangeEnabled));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    public class RampingUpTicksHeightConverter : IMultiValueConverter
    {
        /// <summary>
        /// The inputs, in order, are the tick's actual height, ramping flag, tick value, slider
        /// value, slider maximum, minimum height and maximum height.
        /// </summary>
        private const int expectedValuesLength = 7;
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool result = true;
            // Assume parameters are correct
            double height = 16;
            // This fixed height is returned when the input count is wrong or any input fails to
            // parse.
            if (values.Length != expectedValuesLength)
            {
                return height;
            }

            double tickActualheight = height;
            bool areTicksRampingUp = false;
            double tickValue = 0;
            double sliderValue = 0;
            double sliderMaximum = 0;
            double minimumHeight = 0;
            double maximumHeight = 0;
            result &= double.TryParse(values[0].ToString(), out tickActualheight);
            result &= bool.TryParse(values[1].ToString(), out areTicksRampingUp);
            result &= double.TryParse(values[2].ToString(), out tickValue);
            result &= double.TryParse(values[3].ToString(), out sliderValue);
            result &= double.TryParse(values[4].ToString(), out sliderMaximum);
            result &= double.TryParse(values[5].ToString(), out minimumHeight);
            result &= double.TryParse(values[6].ToString(), out maximumHeight);

            if (!result)
            {
                return height;
            }

            // Without ramping, the tick's own actual height passes through unchanged.
            height = tickActualheight;
            if (areTicksRampingUp)
            {
                // Height grows linearly from the slider value toward the maximum. Example: value
                // 2, maximum 10, tick 6 gives a proportion of 0.5; with heights 4 to 12 the result
                // is 8. A tick at or below the value keeps the minimum height.
                double tickProportion = tickValue > sliderValue ? (tickValue - sliderValue) / (sliderMaximum - sliderValue) : 0;
                height = minimumHeight + (maximumHeight - minimumHeight) * tickProportion;
            }

            return height;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Holds one tick's position; the template binds to RepresentedValue.
    /// </summary>
    public class TickViewmodel
    {
        public double RepresentedValue { get; set; }
        public TickViewmodel() { }
    }

    public class AdvancedTickSlider : Slider
    {
        public static readonly DependencyProperty IsAdditionalThumbVisibleProperty =
            DependencyProperty.Register("IsAdditionalThumbVisible", typeof(bool), typeof(AdvancedTickSlider), new PropertyMetadata(true));

        /// <summary>
        /// The private setter keeps one collection instance for the control's lifetime, so bindings
        /// to it stay attached while its contents are replaced.
        /// </summary>
        public ObservableCollection<TickViewmodel> CustomTicks { get; private set; }

        public AdvancedTickSlider()
        {
            CustomTicks = new ObservableCollection<TickViewmodel>();
            // Ticks are first built on Loaded; before that, OnPropertyChanged skips rebuilding, so
            // property values set during initialisation do not each trigger a build.
            Loaded += (s, e) =>
            {
                CreateTicks();
            };
        }
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (!IsLoaded)
            {
                return;
            }
            // Only these three properties move tick positions. A Value change does not rebuild,
            // because the converters work out per-tick state from the value.
            if (e.Property == TickFrequencyProperty ||
                e.Property == MinimumProperty ||
                e.Property == MaximumProperty)
            {
                CreateTicks();
            }
        }
        public bool IsAdditionalThumbVisible
        {
            get { return (bool)GetValue(IsAdditionalThumbVisibleProperty); }
            set { SetValue(IsAdditionalThumbVisibleProperty, value); }
        }

        public static readonly DependencyProperty AreTicksRampingUpProperty =
            DependencyProperty.Register("AreTicksRampingUp", typeof(bool), typeof(AdvancedTickSlider), new PropertyMetadata(false));

        public bool AreTicksRampingUp
        {
            get { return (bool)GetValue(AreTicksRampingUpProperty); }
            set { SetValue(AreTicksRampingUpProperty, value); }
        }

        /// <summary>
        /// Repopulates the bindable collection using TickFrequency, Minimum, and Maximum.
        /// </summary>
        protected void CreateTicks()
        {
            double min = Minimum;
            double max = Maximum;
            // A zero or negative frequency is treated as 1. Example: 0 to 3 with frequency 0 gives
            // ticks at 1, 2 and 3.
            double step = (TickFrequency > 0.0) ? TickFrequency : 1.0;

            // Math.Round rounds halves to even. Example: 0 to 10 with step 2 gives 5 ticks; with
            // step 4, 2.5 rounds to 2, giving ticks at 4 and 8; with step 6, 1.67 rounds to 2,
            // giving ticks at 6 and 10, as a tick past Maximum is put at Maximum.
            int count = (int)Math.Round((max - min) / step);
            // Tick i sits at Minimum plus (i + 1) steps, capped at Maximum, so no tick is made at
            // Minimum itself.
            double tickValue(int i) => Math.Min(max, min + ((double)(i + 1) * step));
            // The collection is rebuilt when the tick count or the value of any tick changes; a
            // change that keeps both keeps the existing items.
            if (CustomTicks.Count != count || CustomTicks.Where((tick, i) => tick.RepresentedValue != tickValue(i)).Any())
            {
                // Clearing and re-adding raises a reset notification followed by one add
                // notification per tick. If Maximum is below Minimum, count is negative and the
                // collection ends up empty.
                CustomTicks.Clear();
                for (int i = 0; i < count; i++)
                {
                    CustomTicks.Add(new TickViewmodel() { RepresentedValue = tickValue(i) });
                }
            }
        }
    }

}
