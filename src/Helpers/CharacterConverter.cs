using System;
using System.Runtime.InteropServices;
using System.Text;

namespace OnboardMemoryManager.Helpers
{
    public class CharacterConverter
    {
        /// <summary>
        /// Translation uses the calling thread's active keyboard layout.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ToUnicode(uint virtualKeyCode, uint scanCode, byte[] keyboardState, StringBuilder receivingBuffer, int bufferSize, uint flags);

        /// <summary>
        /// Returns a character as a string, given an intercepted key code
        /// </summary>
        /// <param name="keyCode">The intercepted key code</param>
        /// <param name="shift">Translate as if Shift were held</param>
        /// <returns>Corresponding character</returns>
        public static string CharCodeToString(uint keyCode, bool shift = false)
        {
            StringBuilder outputChar = new StringBuilder(256);
            // An all-zero state means no key, Shift included, counts as held, so the unshifted
            // character is produced. With shift, VK_SHIFT (0x10) is marked held instead.
            byte[] keyboardState = new byte[256];
            if (shift) keyboardState[0x10] = 0x80;

            // Convert this single virtual key into its output representation as a character
            ToUnicode(keyCode, 0, keyboardState, outputChar, outputChar.Capacity, 0);

            // Return the string now we have something
            return outputChar.ToString();
        }
    }
}
