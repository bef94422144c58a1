/*
 * Declares an empty STA Main entry point that performs no work.
 */
namespace OnboardMemoryManager
{
    using System;
    using System.Windows;

    class Sentry
    {
        [STAThread]
        public static void Main()
        {
        }
    }
}
