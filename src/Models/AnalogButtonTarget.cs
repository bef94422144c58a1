/*
 * Choice of analog button target: all, left only, or right only.
 */
namespace OnboardMemoryManager.Models
{
    public enum AnalogButtonTarget
    {
        All,
        Left,
        Right
    }
}
