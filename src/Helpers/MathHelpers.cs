using System;

namespace OnboardMemoryManager.Helpers
{
    public static class MathHelpers
    {
        /// <summary>
        /// Returns min when value is below it, max when above it, else value itself.
        /// </summary>
        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
            {
                return min;
            }
            if (value.CompareTo(max) > 0)
            {
                return max;
            }
            return value;
        }
    }
}
