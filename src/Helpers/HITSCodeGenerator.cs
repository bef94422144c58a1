using System;
using System.Collections.Generic;
using System.Text;
using OnboardMemoryManager.Models;

namespace OnboardMemoryManager.Helpers
{
    /// <summary>
    /// Builds the share code of a set of analog buttons: base64 of a UTF-8 string of decimal
    /// digits, the version followed, per button in collection order, by the rapid trigger state
    /// (0 or 1), actuation point, rapid trigger sensitivity and haptic level, each zero-padded to its
    /// field length in HITSCodeConstants.
    /// </summary>
    public class HITSCodeGenerator
    {
        private readonly IEnumerable<AnalogButton> _buttons;

        public HITSCodeGenerator(IEnumerable<AnalogButton> buttons)
        {
            _buttons = buttons;
        }

        public string Generate()
        {
            StringBuilder digits = new StringBuilder();
            digits.Append(Field(HITSCodeConstants.Version, HITSCodeConstants.VersionLength));

            foreach (AnalogButton button in _buttons)
            {
                digits.Append(Field(button.IsRapidTriggerEnabled ? 1 : 0, HITSCodeConstants.RapidTriggerStateCodeLength));
                digits.Append(Field(button.ActuationPoint, HITSCodeConstants.ActuationPointCodeLength));
                digits.Append(Field(button.RapidTriggerSensitivity, HITSCodeConstants.RapidTriggerCodeLength));
                digits.Append(Field(button.HapticLevel, HITSCodeConstants.HapticLevelCodeLength));
            }

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(digits.ToString()));
        }

        private static string Field(int value, int length)
        {
            return value.ToString("D" + length);
        }
    }
}
