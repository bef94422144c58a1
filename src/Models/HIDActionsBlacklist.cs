/*
 * HIDActionBlacklistItem pairs an action with a visibility flag and a list of exempted device
 * numbers. HIDActionsBlacklist.Items builds a new, empty list on every read.
 */
using System.Collections.Generic;
using static logi.hidppio.Feature8100;
using OnboardMemoryManager.Properties;

namespace OnboardMemoryManager.Models
{
    public class HIDActionBlacklistItem
    {
        public HIDAction Action;
        public List<int> Exemptions;
        public bool Visible;
        public HIDActionBlacklistItem(HIDAction action, bool visible = false, List<int> exempted_device_equads = null)
        {
            Action = action;
            Visible = visible;
            // Exemptions stays null when no list is passed.
            Exemptions = exempted_device_equads;
        }
    }
    public class HIDActionsBlacklist
    {
        public static List<HIDActionBlacklistItem> Items
        {
            get
            {
                return new List<HIDActionBlacklistItem>()
                {
                };
            }
        }
    }
}
