/*
 * Extends the standard slider with dependency properties that its control template binds to:
 * title, icon and tooltip, a reset value, an optional on/off toggle, a gauge, range labels and
 * flags for mixed values. Once the template is applied, the template part named
 * CustomSliderPercentageTextBox is bound two-way through a converter over four of those
 * properties. That part only accepts typed or pasted digits. The template part named ResetButton
 * restores ResetValue. Handlers are detached before they are attached, so applying the template
 * again does not subscribe them twice.
 */
using OnboardMemoryManager.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using OnboardMemoryManager.Properties;

namespace OnboardMemoryManager.Components
{
    public class AdvancedSlider : Slider
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(String), typeof(AdvancedSlider), new PropertyMetadata(null));

        public static readonly DependencyProperty TitleIconProperty =
            DependencyProperty.Register("TitleIcon", typeof(ImageSource), typeof(AdvancedSlider), new PropertyMetadata(null));

        public static readonly DependencyProperty TitleTooltipProperty =
            DependencyProperty.Register("TitleTooltip", typeof(String), typeof(AdvancedSlider), new PropertyMetadata(null));

        /// <summary>
        /// Value written back by the reset button; the default is 0.
        /// </summary>
        public static readonly DependencyProperty ResetValueProperty =
            DependencyProperty.Register("ResetValue", typeof(double), typeof(AdvancedSlider), new PropertyMetadata((double)0));

        public static readonly DependencyProperty HasToggleableStateProperty =
            DependencyProperty.Register("HasToggleableState", typeof(bool), typeof(AdvancedSlider), new PropertyMetadata(true));

        /// <summary>
        /// The default label is read from the localized resources when the property is registered.
        /// </summary>
        public static readonly DependencyProperty ToggleLabelProperty =
            DependencyProperty.Register("ToggleLabel", typeof(String), typeof(AdvancedSlider), new PropertyMetadata(Properties.Resources.Enabled));

        /// <summary>
        /// Starts true, and the reset button sets it back to true when the slider has a toggle.
        /// </summary>
        public static readonly DependencyProperty ToggleableStateProperty =
            DependencyProperty.Register("ToggleableState", typeof(bool), typeof(AdvancedSlider), new PropertyMetadata(true));

        public static readonly DependencyProperty HasMixedToggleableStateProperty =
            DependencyProperty.Register("HasMixedToggleableState", typeof(bool), typeof(AdvancedSlider), new PropertyMetadata(false));

        public static readonly DependencyProperty HasGaugeProperty =
            DependencyProperty.Register("HasGauge", typeof(bool), typeof(AdvancedSlider), new PropertyMetadata(true));

        public static readonly DependencyProperty GaugeValueProperty =
            DependencyProperty.Register("GaugeValue", typeof(double), typeof(AdvancedSlider), new PropertyMetadata((double)0));

        public static readonly DependencyProperty AreTicksRampingUpProperty =
            DependencyProperty.Register("AreTicksRampingUp", typeof(bool), typeof(AdvancedSlider), new PropertyMetadata(false));

        public static readonly DependencyProperty IsRangeLabeledProperty =
            DependencyProperty.Register("IsRangeLabeled", typeof(bool), typeof(AdvancedSlider), new PropertyMetadata(true));

        public static readonly DependencyProperty SliderLabelProperty =
            DependencyProperty.Register("SliderLabel", typeof(String), typeof(AdvancedSlider), new PropertyMetadata("Element Name"));

        public static readonly DependencyProperty MinimumLabelProperty =
            DependencyProperty.Register("MinimumLabel", typeof(String), typeof(AdvancedSlider), new PropertyMetadata("Min"));

        /// <summary>
        /// An empty default; this is one of the four inputs to the text box converter.
        /// </summary>
        public static readonly DependencyProperty MinimumValueDisplayOverrideProperty =
            DependencyProperty.Register("MinimumValueDisplayOverride", typeof(String), typeof(AdvancedSlider), new PropertyMetadata(""));

        /// <summary>
        /// Another converter input, so the text box display can react when the slider stands for
        /// values that differ.
        /// </summary>
        public static readonly DependencyProperty HasMixedValueProperty =
            DependencyProperty.Register("HasMixedValue", typeof(bool), typeof(AdvancedSlider), new PropertyMetadata(false));

        public static readonly DependencyProperty MaximumLabelProperty =
            DependencyProperty.Register("MaximumLabel", typeof(String), typeof(AdvancedSlider), new PropertyMetadata("Max"));

        /// <summary>
        /// No default is supplied, so the property starts at the bool default, false.
        /// </summary>
        public static readonly DependencyProperty IsAdvancedProperty =
            DependencyProperty.Register("IsAdvanced", typeof(bool), typeof(AdvancedSlider), new PropertyMetadata(new PropertyChangedCallback(OnIsAdvancedPropertyChanged)));

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The converter receives the values in the order the bindings are added: override
            // text, Minimum, Value, then HasMixedValue; reordering these lines changes which value
            // it sees at each index.
            MinimumValueDisplayOverrideConverter converter = new MinimumValueDisplayOverrideConverter();
            // TwoWay lets text typed into the box go back through the converter's ConvertBack to
            // the source properties.
            MultiBinding binding = new MultiBinding() { Converter = converter, Mode = BindingMode.TwoWay };
            binding.Bindings.Add(new Binding("MinimumValueDisplayOverride") { Source = this });
            binding.Bindings.Add(new Binding("Minimum") { Source = this });
            binding.Bindings.Add(new Binding("Value") { Source = this });
            binding.Bindings.Add(new Binding("HasMixedValue") { Source = this });
            // If the template has no part with this name, the box gets neither the binding nor the
            // input filtering.
            if (GetTemplateChild("CustomSliderPercentageTextBox") is TextBox textBox)
            {
                textBox.SetBinding(TextBox.TextProperty, binding);

                // Removing a handler that is not attached does nothing, so this pair is safe on
                // the first call and prevents duplicates on later ones.
                textBox.PreviewTextInput -= OnValueTextBoxPreviewTextInput;
                textBox.PreviewTextInput += OnValueTextBoxPreviewTextInput;

                // The paste handler is replaced in the same way, for the same reason.
                DataObject.RemovePastingHandler(textBox, OnValueTextBoxPasting);
                DataObject.AddPastingHandler(textBox, OnValueTextBoxPasting);
            }
            // The reset button is optional in the same way; without it, nothing resets the slider.
            if (GetTemplateChild("ResetButton") is Button button)
            {
                button.Click -= OnResetButtonClick;
                button.Click += OnResetButtonClick;
            }
        }

        /// <summary>
        /// Any text that fails to parse as a double counts as a placeholder: an empty box, for
        /// example, or display text that is not a number. "12" is not a placeholder.
        /// </summary>
        private static bool IsPlaceholderText(TextBox textBox)
        {
            return !double.TryParse(textBox.Text, out _);
        }

        private static void ReplacePlaceholderWith(TextBox textBox, string text)
        {
            textBox.Text = text;
            // Putting the caret at the end means the next digit is appended. For example, typing 5
            // over a placeholder leaves "5" with the caret at index 1.
            textBox.CaretIndex = textBox.Text.Length;
        }

        private static void OnValueTextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!(sender is TextBox textBox)) return;
            // Text with any non-digit, such as a minus sign or a decimal separator, is blocked by
            // marking the event handled, so the box cannot receive negative or fractional input by
            // typing.
            if (!IsAllDigits(e.Text))
            {
                e.Handled = true;
                return;
            }
            // Over a placeholder, the typed digit replaces all of the content instead of being
            // inserted into it. Marking the event handled stops the default insertion from adding
            // the digit a second time.
            if (IsPlaceholderText(textBox))
            {
                ReplacePlaceholderWith(textBox, e.Text);
                e.Handled = true;
            }
        }

        private static void OnValueTextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Data with no text format yields null, which IsAllDigits rejects, so such pastes are
            // cancelled.
            string pastingText = e.DataObject.GetDataPresent(DataFormats.Text) ? e.DataObject.GetData(DataFormats.Text) as string : null;
            if (textBox is null || !IsAllDigits(pastingText))
            {
                e.CancelCommand();
                return;
            }
            // Over a placeholder, the pasted digits replace the whole text; otherwise the paste
            // goes ahead normally and inserts at the caret.
            if (IsPlaceholderText(textBox))
            {
                ReplacePlaceholderWith(textBox, pastingText);
                // Avoid possible duplication
                e.CancelCommand();
            }
        }

        private static bool IsAllDigits(string text)
        {
            // Null or empty text counts as not all digits, so an empty paste or input is rejected.
            if (string.IsNullOrEmpty(text)) return false;
            foreach (char c in text)
            {
                // char.IsDigit accepts any Unicode decimal digit, not only 0 to 9.
                if (!char.IsDigit(c)) return false;
            }
            return true;
        }

        private void OnResetButtonClick(object sender, RoutedEventArgs e)
        {
            // The slider's range coercion keeps the restored value between Minimum and Maximum.
            Value = ResetValue;
            // The toggle is switched back on only when the slider shows one; otherwise
            // ToggleableState is left alone.
            if (HasToggleableState)
            {
                ToggleableState = true;
            }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public ImageSource TitleIcon
        {
            get { return (ImageSource)GetValue(TitleIconProperty); }
            set { SetValue(TitleIconProperty, value); }
        }
        public String TitleTooltip
        {
            get { return (String)GetValue(TitleTooltipProperty); }
            set { SetValue(TitleTooltipProperty, value); }
        }
        public double ResetValue
        {
            get { return (double)GetValue(ResetValueProperty); }
            set { SetValue(ResetValueProperty, value); }
        }
        public bool HasToggleableState
        {
            get { return (bool)GetValue(HasToggleableStateProperty); }
            set { SetValue(HasToggleableStateProperty, value); }
        }

        public string ToggleLabel
        {
            get { return (string)GetValue(ToggleLabelProperty); }
            set { SetValue(ToggleLabelProperty, value); }
        }
        public bool ToggleableState
        {
            get { return (bool)GetValue(ToggleableStateProperty); }
            set { SetValue(ToggleableStateProperty, value); }
        }
        public bool HasMixedToggleableState
        {
            get { return (bool)GetValue(HasMixedToggleableStateProperty); }
            set { SetValue(HasMixedToggleableStateProperty, value); }
        }
        public bool HasGauge
        {
            get { return (bool)GetValue(HasGaugeProperty); }
            set { SetValue(HasGaugeProperty, value); }
        }
        public double GaugeValue
        {
            get { return (double)GetValue(GaugeValueProperty); }
            set { SetValue(GaugeValueProperty, value); }
        }
        public bool AreTicksRampingUp
        {
            get { return (bool)GetValue(AreTicksRampingUpProperty); }
            set { SetValue(AreTicksRampingUpProperty, value); }
        }
        public bool IsRangeLabeled
        {
            get { return (bool)GetValue(IsRangeLabeledProperty); }
            set { SetValue(IsRangeLabeledProperty, value); }
        }
        public string SliderLabel
        {
            get { return (string)GetValue(SliderLabelProperty); }
            set { SetValue(SliderLabelProperty, value); }
        }
        public string MinimumLabel
        {
            get { return (string)GetValue(MinimumLabelProperty); }
            set { SetValue(MinimumLabelProperty, value); }
        }
        public string MinimumValueDisplayOverride
        {
            get { return (string)GetValue(MinimumValueDisplayOverrideProperty); }
            set { SetValue(MinimumValueDisplayOverrideProperty, value); }
        }
        public bool HasMixedValue
        {
            get { return (bool)GetValue(HasMixedValueProperty); }
            set { SetValue(HasMixedValueProperty, value); }
        }
        public string MaximumLabel
        {
            get { return (string)GetValue(MaximumLabelProperty); }
            set { SetValue(MaximumLabelProperty, value); }
        }

        /// <summary>
        /// Re-setting the same value through the CLR property stores an equal value, so this
        /// callback is not triggered again.
        /// </summary>
        private static void OnIsAdvancedPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as AdvancedSlider).IsAdvanced = (bool)e.NewValue;
        }

        public bool IsAdvanced
        {
            get { return (bool)GetValue(IsAdvancedProperty); }
            set { SetValue(IsAdvancedProperty, value); }
        }
    }
}
