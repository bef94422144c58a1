#region Using Directives

using OnboardMemoryManager.Helpers;

using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace OnboardMemoryManager.Components
{
    public class NumericTextBox : BaseTextBox
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(UInt32), typeof(NumericTextBox), new PropertyMetadata((UInt32)0));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(UInt32), typeof(NumericTextBox), new PropertyMetadata(UInt32.MaxValue));
        public static readonly DependencyProperty RoundToNearestHundredProperty = DependencyProperty.Register("RoundToNearestHundred", typeof(Boolean), typeof(NumericTextBox), new PropertyMetadata(false));

        public UInt32 Minimum
        {
            get => (UInt32)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public UInt32 Maximum
        {
            get => (UInt32)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public Boolean RoundToNearestHundred
        {
            get => (bool)GetValue(RoundToNearestHundredProperty);
            set => SetValue(RoundToNearestHundredProperty, value);
        }

        /// <summary>
        /// Accepted input always leaves the box showing CachedLastSetValue. Rejected input reverts
        /// the box to that value without changing it.
        /// </summary>
        protected override void HandleUserInput(Object element)
        {
            // Convert the generic UI into a textbox, else return
            if (!(element is TextBox textbox))
            {
                return;
            }

            // Get the current text
            String text = textbox.Text;

            // Is this just an empty string
            Boolean isEmptyString = text.Trim() == "" || text.Trim() == Properties.Resources.Empty;

            // Does this try to parse into what we want
            Boolean canParse = UInt32.TryParse(text, out UInt32 value);

            // Ensure that the user has not been naughty and tried inputting letters and such
            Boolean hasLetters = text.Any(char.IsLetter);
            // Anything other than ASCII letters, digits and whitespace counts as special, so "-5"
            // and "+5" are rejected before parsing.
            Boolean hasSpecial = Regex.IsMatch(text, "[^a-zA-Z0-9\\s]");
            // Whitespace passes these checks. UInt32.TryParse accepts it only at the ends, so " 42
            // " parses, while "4 2" or a number above UInt32.MaxValue falls through to the final
            // revert.
            if (hasLetters || hasSpecial || isEmptyString)
            {
                // Revert back to the last set value, as this input was invalid
                textbox.Text = CachedLastSetValue;

                return;
            }
            else if (canParse == true)
            {
                // Clamp the value the user is attempting to input to be between the specified values
                value = MathHelpers.Clamp(value, Minimum, Maximum);

                // Do we want to round to the hundred
                if (RoundToNearestHundred == true)
                {
                    // Execute rounding
                    long roundedValue = BunnyHoppingHelper.RoundToNearestHundred(value);
                    
                    // Convert the cached value
                    if (UInt32.TryParse(CachedLastSetValue, out UInt32 cachedValue))
                    {
                        // roundedValue is computed after clamping and is not clamped again.
                        if (roundedValue != cachedValue)
                        {
                            CachedLastSetValue = roundedValue.ToString();
                            textbox.Text = CachedLastSetValue;
                        }
                        else
                        {
                            // Rewriting the text even when the value is unchanged normalizes what
                            // was typed, e.g. "042" is shown as "42".
                            textbox.Text = CachedLastSetValue;
                        }
                    }
                    else
                    {
                        // A cache that does not parse as UInt32 is replaced outright by the new
                        // value.
                        CachedLastSetValue = roundedValue.ToString();
                        textbox.Text = CachedLastSetValue;
                    }
                }
                else
                {
                    // Convert the cached value
                    if (UInt32.TryParse(CachedLastSetValue, out UInt32 cachedValue))
                    {
                        if (value != cachedValue)
                        {
                            CachedLastSetValue = "" + value;
                            textbox.Text = CachedLastSetValue;
                        }
                        else
                        {
                            textbox.Text = CachedLastSetValue;
                        }
                    }
                    else
                    {
                        CachedLastSetValue = "" + value;
                        textbox.Text = CachedLastSetValue;
                    }
                }
            }
            else
            {
                // Revert back to the last set value, as this input was invalid
                textbox.Text = CachedLastSetValue;
            }
        }
    }
}
