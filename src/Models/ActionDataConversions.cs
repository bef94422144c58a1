using static logi.hidppio.Feature8100;

namespace OnboardMemoryManager.Models
{
    /// <summary>
    /// Turns device macros into the action values of the Action catalogue.
    /// </summary>
    public static class ActionDataConversions
    {
        /// <summary>
        /// Returns the value of the default action whose macro equals the given one, or NO_ACTION
        /// when none does (a recorded key, for example).
        /// </summary>
        public static uint MacroToDefaultActionValue(OnboardMacro macro)
        {
            int index = HIDActionsDefaults.Items.FindIndex((item) => item.Macro == macro);
            return index < 0 ? HIDAction.NO_ACTION : (uint)index;
        }
    }
}
