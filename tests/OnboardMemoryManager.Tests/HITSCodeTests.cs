/*
 * Checks the share code for analog buttons in both directions. The generator turns a pair of
 * buttons into base64 text. The parser applies that text to another pair, using the resolution
 * limits in Metadata. A rejected code must leave every button as it was, including buttons whose
 * own digits were valid.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using OnboardMemoryManager.Helpers;
using OnboardMemoryManager.Models;
using Xunit;

namespace OnboardMemoryManager.Tests
{
    public class HITSCodeTests
    {
        // Resolutions: actuation 40, haptics 5, rapid trigger sensitivity 20.
        private static readonly AnalogMetadata Metadata = new AnalogMetadata(40, 5, 20);

        /// <summary>
        /// Builds two buttons where the second differs from the first in every field: rapid trigger
        /// is inverted and the other values are one higher.
        /// </summary>
        private static ObservableCollection<AnalogButton> Buttons(bool rt, int actuation, int sensitivity, int haptic)
        {
            return new ObservableCollection<AnalogButton>
            {
                new AnalogButton { IsRapidTriggerEnabled = rt, ActuationPoint = actuation, RapidTriggerSensitivity = sensitivity, HapticLevel = haptic },
                new AnalogButton { IsRapidTriggerEnabled = !rt, ActuationPoint = actuation + 1, RapidTriggerSensitivity = sensitivity + 1, HapticLevel = haptic + 1 },
            };
        }

        /// <summary>
        /// Wraps a digit string the same way the expected codes are wrapped: UTF-8 bytes, then
        /// base64.
        /// </summary>
        private static string Encode(string digits) => Convert.ToBase64String(Encoding.UTF8.GetBytes(digits));

        /// <summary>
        /// Flattens each button into four ints (rapid trigger as 1 or 0, actuation, sensitivity,
        /// haptic), so two collections can be compared by value.
        /// </summary>
        private static int[] State(ObservableCollection<AnalogButton> buttons) =>
            buttons.SelectMany(b => new[] { b.IsRapidTriggerEnabled ? 1 : 0, b.ActuationPoint, b.RapidTriggerSensitivity, b.HapticLevel }).ToArray();

        [Fact]
        public void SharedCodeImportsIntoOtherButtons()
        {
            var source = Buttons(true, 39, 19, 0);
            // Every target field differs from the source, so the equality check after parsing
            // proves that every field was written.
            var target = Buttons(false, 10, 10, 2);

            string code = new HITSCodeGenerator(source).Generate();

            // The digits are a two-digit version "00", then seven per button: one for rapid
            // trigger and two each for actuation, sensitivity and haptic. The first button (on,
            // 39, 19, 0) gives "1391900".
            Assert.Equal(Encode("00" + "1391900" + "0402001"), code);
            Assert.True(new HITSCodeParser(target, Metadata).TryParse(code));
            Assert.Equal(State(source), State(target));
        }

        [Theory]
        [InlineData("@@@@")]                          // not base64
        public void MalformedCodeLeavesButtonsUnchanged(string code)
        {
            AssertRejected(code);
        }

        [Theory]
        [InlineData("001391900040200")]               // one digit short of two buttons
        [InlineData("001391900040200\u0661")]         // not an ASCII digit (a Unicode decimal digit)
        [InlineData("0113919000402001")]              // unknown version
        [InlineData("0023919000402001")]              // rapid trigger state 2
        [InlineData("0010019000402001")]              // actuation below its minimum 1
        [InlineData("0014119000402001")]              // actuation above resolution 40
        [InlineData("0013900000402001")]              // sensitivity below its minimum 1
        [InlineData("0013921000402001")]              // sensitivity above resolution 20
        [InlineData("0013919000402006")]              // haptic above resolution 5 on the second button: the first stays unchanged too
        public void InvalidCodeLeavesButtonsUnchanged(string digits)
        {
            // The digits are encoded first, so these codes decode cleanly and can fail only on
            // their content.
            AssertRejected(Encode(digits));
        }

        /// <summary>
        /// Requires both a false result and an untouched state. The last invalid case therefore
        /// needs the whole code to be checked before any button is written.
        /// </summary>
        private static void AssertRejected(string code)
        {
            var target = Buttons(false, 10, 10, 2);
            int[] before = State(target);

            Assert.False(new HITSCodeParser(target, Metadata).TryParse(code));
            Assert.Equal(before, State(target));
        }
    }
}
