using System;
using System.Collections.Generic;
using System.Text;
using OnboardMemoryManager.Models;

namespace OnboardMemoryManager.Helpers
{
    /// <summary>
    /// Reads a share code written by HITSCodeGenerator back into a set of analog buttons.
    /// </summary>
    public class HITSCodeParser
    {
        private readonly IList<AnalogButton> _buttons;
        private readonly AnalogMetadata _metadata;

        public HITSCodeParser(IList<AnalogButton> buttons, AnalogMetadata metadata)
        {
            _buttons = buttons;
            _metadata = metadata;
        }

        /// <summary>
        /// The code must be valid base64 of ASCII digits, carry this version and exactly one field
        /// group per button, and every value must lie in its range (the Min constants up to the
        /// metadata's resolutions). Only then are the buttons changed; otherwise false and the
        /// buttons stay as they were.
        /// </summary>
        public bool TryParse(string code)
        {
            string digits;
            try
            {
                // A null or malformed code throws here and gives false. Bytes that are not ASCII
                // decode to characters that the digit check below rejects.
                digits = Encoding.UTF8.GetString(Convert.FromBase64String(code));
            }
            catch (Exception)
            {
                return false;
            }

            int groupLength = HITSCodeConstants.RapidTriggerStateCodeLength + HITSCodeConstants.ActuationPointCodeLength +
                HITSCodeConstants.RapidTriggerCodeLength + HITSCodeConstants.HapticLevelCodeLength;
            // This exact length keeps every Substring in Read inside the string. With 4 buttons it
            // is VersionLength + 4 * groupLength digits; with no buttons only the version remains.
            if (digits.Length != HITSCodeConstants.VersionLength + groupLength * _buttons.Count)
            {
                return false;
            }

            foreach (char c in digits)
            {
                // Only '0'-'9' are allowed, so int.Parse in Read never sees a sign, space or other
                // digit form, and values are never negative.
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }

            int position = 0;
            if (Read(digits, ref position, HITSCodeConstants.VersionLength) != HITSCodeConstants.Version)
            {
                return false;
            }

            // Every group is checked before any button is written, so a bad last group leaves all
            // buttons unchanged.
            int[][] values = new int[_buttons.Count][];
            for (int i = 0; i < _buttons.Count; i++)
            {
                int rapidTriggerState = Read(digits, ref position, HITSCodeConstants.RapidTriggerStateCodeLength);
                int actuationPoint = Read(digits, ref position, HITSCodeConstants.ActuationPointCodeLength);
                int rapidTriggerSensitivity = Read(digits, ref position, HITSCodeConstants.RapidTriggerCodeLength);
                int hapticLevel = Read(digits, ref position, HITSCodeConstants.HapticLevelCodeLength);

                // The state is 0 or 1, read as disabled or enabled.
                if (rapidTriggerState > 1 ||
                    !InRange(actuationPoint, AnalogMetadata.AnalogButtonLevelMin, _metadata.AnalogButtonLevelResolution) ||
                    !InRange(rapidTriggerSensitivity, AnalogMetadata.RapidTriggerSensitivityMin, _metadata.RapidTriggerSensitivityResolution) ||
                    !InRange(hapticLevel, AnalogMetadata.HapticLevelMin, _metadata.HapticsResolution))
                {
                    return false;
                }

                values[i] = new[] { rapidTriggerState, actuationPoint, rapidTriggerSensitivity, hapticLevel };
            }

            for (int i = 0; i < _buttons.Count; i++)
            {
                _buttons[i].IsRapidTriggerEnabled = values[i][0] == 1;
                _buttons[i].ActuationPoint = values[i][1];
                _buttons[i].RapidTriggerSensitivity = values[i][2];
                _buttons[i].HapticLevel = values[i][3];
            }
            return true;
        }

        private static int Read(string digits, ref int position, int length)
        {
            int value = int.Parse(digits.Substring(position, length));
            position += length;
            return value;
        }

        private static bool InRange(int value, uint min, uint max)
        {
            // The int and uint are both widened to long, so no value wraps around.
            return value >= min && value <= max;
        }
    }
}
