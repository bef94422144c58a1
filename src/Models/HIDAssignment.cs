using logi.hidppio;
using OnboardMemoryManager.Helpers;
using OnboardMemoryManager.Properties;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace OnboardMemoryManager.Models
{
    public class HIDAssignment : Assignment
    {
        private int _index;
        private bool _initializedEnabled;
        private bool _isGshift;

        /// <summary>
        /// An empty assignment, filled in field by field by HIDProfile.populateFields, which adds
        /// the actions itself.
        /// </summary>
        public HIDAssignment()
        {
        }

        public HIDAssignment(Feature8100.OnboardMacro macro, int visible_index, int index, bool enabled, bool isGshift)
        {
            VisibleIndex = visible_index;
            _index = index;
            // Kept apart from IsEnabled, which can change later. This holds the value given at
            // construction.
            _initializedEnabled = enabled;
            _isGshift = isGshift;
            IsEnabled = enabled;

            // G-shift buttons draw from a separate default list. The defaults go into a new
            // collection, so the Add below does not grow the shared list.
            Actions = new ObservableCollection<Action>(
                (_isGshift ?
                      HIDActionsDefaults.GShiftItems :
                      HIDActionsDefaults.Items)
                .Cast<Action>().ToList());

            Action = Actions.FirstOrDefault((item) => { return item != null && item is HIDAction && (item as HIDAction).Macro == macro; });
            if (Action == null)
            {
                Action = new HIDAction(macro);
                // An unrecognised macro falls back to the default no-action entry. First throws if
                // the defaults contain none. Any other custom macro is added so the selection
                // appears in Actions.
                if (Action.Title == Resources.Action_Invalid)
                {
                    Action = Actions.First((item) => item is HIDAction && (item as HIDAction).Macro.button_behavior == Feature8100.BUTTON_BEHAVIOR.FUNCTION_EXECUTION && (item as HIDAction).Macro.function_opcode == Feature8100.FUNCTION_OPCODES.NO_ACTION);
                }
                else
                {
                    Actions.Add(Action);
                }
            }
        }

        public int Index
        {
            get => _index;
            set => _index = value;
        }
        /// <summary>
        /// Setting it also sets IsEnabled, as the constructor above does.
        /// </summary>
        public bool InitializedEnabled
        {
            get => _initializedEnabled;
            set
            {
                _initializedEnabled = value;
                IsEnabled = value;
            }
        }
        public bool isGshift
        {
            get => _isGshift;
            set => _isGshift = value;
        }
        public int ComponentID { get; set; }
        public bool IsExtended { get; set; }
        /// <summary>
        /// The catalogue value (see Action.GetAllEntries) selected when the stored action is
        /// blacklisted or invalid.
        /// </summary>
        public uint DefaultAction { get; set; }
        public ICollection<HIDAction> BlacklistRules { get; } = new List<HIDAction>();
        /// <summary>
        /// The action read from the device when the assignment was built.
        /// </summary>
        public HIDAction InitializedAction { get; set; }
    }
}
