/*
 * A bindable model of one button assignment: the chosen action, the list of actions it can choose
 * from, its display position, and enabled and warning flags. Each setter assigns and raises
 * PropertyChanged only when the new value differs, so assigning the same value raises nothing. The
 * parameterless constructor starts with an empty action list. The indexed constructor copies
 * HIDActionsDefaults.Items and picks one entry by position.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace OnboardMemoryManager.Models
{
    public class Assignment : INotifyPropertyChanged
    {
        private int visibleIndex;
        private Action action;
        private ObservableCollection<Action> _actions;
        private bool _enabled = true;
        private bool _profileCycleWarning;

        public event PropertyChangedEventHandler PropertyChanged;

        public Assignment()
        {
            Actions = new ObservableCollection<Action>();
        }

        /// <summary>
        /// Writes the backing fields directly, so no change events are raised for VisibleIndex,
        /// Action or IsEnabled during construction.
        /// </summary>
        public Assignment(int visible_index, int action_index, bool enabled = true)
        {
            // action_index names an entry of the action catalogue (see Action.GetAllEntries).
            Actions = new ObservableCollection<Action>(HIDActionsDefaults.Items);

            visibleIndex = visible_index;
            // An index outside the list leaves Action null. For example, with five default items,
            // -1 and 5 both give no action, while 4 picks the last one.
            if (action_index > -1 && action_index < Actions.Count)
            {
                action = Actions[action_index];
            }
            _enabled = enabled;
        }

        public int VisibleIndex
        {
            get => visibleIndex;
            set
            {
                if (value != visibleIndex)
                {
                    visibleIndex = value;
                    OnPropertyChanged();
                }
            }
        }

        public Action Action
        {
            get => action;
            set
            {
                if (value != action)
                {
                    action = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsEnabled
        {
            get => _enabled;
            set
            {
                if (value != _enabled)
                {
                    _enabled = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool ProfileCycleWarning
        {
            get
            {
                return _profileCycleWarning;
            }
            set
            {
                if (value != _profileCycleWarning)
                {
                    _profileCycleWarning = value;
                    OnPropertyChanged();
                }
            }
        }

        public ObservableCollection<Action> Actions
        {
            get => _actions;
            set
            {
                if (value != _actions)
                {
                    _actions = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters call this with no
        /// argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
