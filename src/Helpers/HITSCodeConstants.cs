/*
 * Holds the version value and the fixed length of each field that makes up a code.
 */
namespace OnboardMemoryManager.Helpers
{
    internal static class HITSCodeConstants
    {
        internal const int Version = 0;
        internal const int VersionLength = 2;
        
        /// <summary>
        /// This field takes one unit, while every other field takes two.
        /// </summary>
        internal const int RapidTriggerStateCodeLength = 1;
        
        internal const int ActuationPointCodeLength = 2;
        
        internal const int RapidTriggerCodeLength = 2;

        internal const int HapticLevelCodeLength = 2;
    };
}
