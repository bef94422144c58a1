using OnboardMemoryManager.Components;
using System.Collections.Generic;
using System.Linq;
using static logi.hidppio.Feature8100;

namespace OnboardMemoryManager.Models
{
    public class Action : ComboSelectDataItem
    {
        private int _id;
        public int ID
        {
            get => _id;
            set
            {
                if (value != _id)
                {
                    _id = value;
                    OnPropertyChanged("ID");
                }
            }
        }
        /// <summary>
        /// Title holds a resource key. The getter returns the localized string for that key, or the
        /// key itself when the resources have no such entry.
        /// </summary>
        public override string Title
        {
            get
            {
                return Properties.Resources.ResourceManager.GetString(base.Title) ?? base.Title;
            }
            set
            {
                base.Title = value;
            }
        }

        /// <summary>
        /// The button-action catalogue. An action value is the position of an entry in
        /// HIDActionsDefaults.Items, and each entry is listed with its title.
        /// </summary>
        public static List<KeyValuePair<uint, string>> GetAllEntries()
        {
            return HIDActionsDefaults.Items.Select((item, i) => new KeyValuePair<uint, string>((uint)i, item.Title)).ToList();
        }

        /// <summary>
        /// The entries offered on a button-group button: root 4 is the shift button, which takes
        /// every entry but the G-shift function (left out of button lists, see GetGShiftRoot);
        /// roots 5 and 6 are the profile-DPI and stage-DPI buttons, which take the list without
        /// the shift functions (HIDActionsDefaults.GShiftItems).
        /// </summary>
        public static List<KeyValuePair<uint, string>> GetRootEntries(int root)
        {
            if (root == 4)
            {
                uint gshift_root = GetGShiftRoot();
                return GetAllEntries().Where(kv => kv.Key != gshift_root).ToList();
            }

            List<HIDAction> items = HIDActionsDefaults.Items;
            List<HIDAction> gshift_items = HIDActionsDefaults.GShiftItems;
            return GetAllEntries().Where(kv => gshift_items.Any(item => item.Macro == items[(int)kv.Key].Macro)).ToList();
        }

        /// <summary>
        /// The entry's name and second name. Entries have no second name, so it is empty.
        /// </summary>
        public static KeyValuePair<string, string> GetActionName(uint actionValue)
        {
            return new KeyValuePair<string, string>(HIDActionsDefaults.Items[(int)actionValue].Title, "");
        }

        /// <summary>
        /// The value of the G-shift function entry.
        /// </summary>
        public static uint GetGShiftRoot()
        {
            return (uint)HIDActionsDefaults.Items.FindIndex((item) => item.Macro.button_behavior == BUTTON_BEHAVIOR.FUNCTION_EXECUTION && item.Macro.function_opcode == FUNCTION_OPCODES.G_SHIFT);
        }

        /// <summary>
        /// The blacklist rules of the buttons and of the button-group buttons. HIDActionsBlacklist
        /// holds the one list, so each is that list.
        /// </summary>
        public static IEnumerable<HIDActionBlacklistItem> BLACKLIST => HIDActionsBlacklist.Items;
        public static IEnumerable<HIDActionBlacklistItem> SHIFT_BLACKLIST => HIDActionsBlacklist.Items;
        public static IEnumerable<HIDActionBlacklistItem> PROFILE_DPI_BLACKLIST => HIDActionsBlacklist.Items;
        public static IEnumerable<HIDActionBlacklistItem> STAGE_DPI_BLACKLIST => HIDActionsBlacklist.Items;
    }
}
