/*
 * Converts between a device timeout byte and milliseconds in steps of 10, and rounds values to the
 * nearest hundred. Both 0 and 0xFF count as disabled.
 */
using System;

namespace OnboardMemoryManager.Helpers
{
    public static class BunnyHoppingHelper
    {
        public static bool IsBunnyHoppingEnabled(byte bunny_hopping_timeout)
        {
            if (bunny_hopping_timeout == 0 || bunny_hopping_timeout == 0xFF)
            {
                return false;
            }

            return true;
        }

        public static uint ConvertTimeoutToMs(byte bunny_hopping_timeout)
        {
            return (uint)(bunny_hopping_timeout * 10);
        }

        public static byte ConvertTimeoutToByte(uint bunny_hopping_timeout)
        {
            // Integer division drops the remainder, so 1234 ms gives 123.
            return (byte)(bunny_hopping_timeout / 10);
        }

        public static int RoundToNearestHundred(uint value)
        {
            // Midpoints round up: 150 gives 1.5, which rounds to 2, so the result is 200.
            return (int)(Math.Round(value / 100.0, 0, MidpointRounding.AwayFromZero) * 100);
        }
    }
}
