using logi.hidppio;
using OnboardMemoryManager.Components;
using OnboardMemoryManager.Helpers;
using OnboardMemoryManager.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Action = OnboardMemoryManager.Models.Action;

namespace OnboardMemoryManager.Controllers
{
  /// <summary>
  /// This is the editor state for one button in one profile: the combo's action list, keystroke
  /// recording and the profile-cycling warning.
  /// </summary>
  public class Assignment : INotifyPropertyChanged
  {
    public class AssignmentActionListChangedEventArgs : EventArgs
    {
      public Action Action { get; set; }
      public bool IsRecording { get; set; }
      public bool ProfileCycleWarning { get; set; }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    public event EventHandler<AssignmentActionListChangedEventArgs> AssignmentActionListChanged;

    private enum staticActions
    {
      INVALID = 0,
      NEW_KEYSTROKE = 1
    }

    private Models.Profile _profile;
    private Models.Assignment _assignment;
    private const int _assignmentStackSize = 3;
    private ObservableCollection<ComboSelectDataItem> _assignments = new ObservableCollection<ComboSelectDataItem>();
    private Queue<HIDAction> _assignmentStack = new Queue<HIDAction>(_assignmentStackSize);
    private bool _assignmentStaticActionSelectedLock = false;
    private CancellationTokenSource _recordingTaskCancellationTokenSource;
    private bool _isRecording;

    /// <summary>
    /// Creates its own empty HIDAssignment model, which the profile then fills in.
    /// </summary>
    public Assignment(Models.Profile profile) : this(profile, new HIDAssignment())
    {
    }

    public Assignment(Models.Profile profile, Models.Assignment assignment)
    {
      _profile = profile; // Important to maintain ref to parent
      _assignment = assignment;
      _assignment.PropertyChanged += AssignmentPropertyChanged;
      GenerateAssignmentCache();
    }

    protected void OnPropertyChanged(string propertyName)
    {
      // Listeners receive every notification twice, once with the model as sender and once with
      // this controller.
      PropertyChanged?.Invoke(_assignment, new PropertyChangedEventArgs(propertyName));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void AssignmentPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Assignments")
      {
        // Assignments have one column less than the combo box has, because the static actions are added onto it
        GenerateAssignmentCache();

        foreach (ComboSelectDataItem item in _assignments)
        {
          HIDAction action = item as HIDAction;
          // Recorded standard-key remaps are queued again so later recordings can evict them once
          // the stack is full.
          if (action != null
            && action.Macro.button_behavior == logi.hidppio.Feature8100.BUTTON_BEHAVIOR.REMAPPING
            && action.Macro.remapping_opcode == logi.hidppio.Feature8100.REMAPPING_OPCODES.MAPPED_TO_STANDARD_KEY)
          {
            // Preserve the modified entries from other profile's assignments
            _assignmentStack.Enqueue(action);
          }
        }
      }

      // The model's own event is forwarded with its original sender.
      PropertyChanged?.Invoke(sender, e);
    }

    public void GenerateAssignmentCache()
    {
      ActionsComboSelectItems.Clear();

      Application app = App.Current;

      // The model's actions come first, then a separator and the New keystroke entry, which is
      // identified by its ID of 1.
      List<ComboSelectDataItem> actions = new List<ComboSelectDataItem>(_assignment.Actions.Cast<ComboSelectDataItem>().Concat(new List<ComboSelectDataItem>
      {
        new ComboSelectItemSeparator(),
        new Models.Action
        {
          Title = "Assignments_New_Keystroke",
          Foreground = (Brush) app.FindResource("ColorBrush.Primary"),
          ID = (int) staticActions.NEW_KEYSTROKE
        }
      }).ToList());

      bool displayProfileCyclingActions = true;
      HIDProfile p = _profile as HIDProfile;
      if (p != null)
      {
        HIDMouse m = p.Device as HIDMouse;
        // A profile count of 0 or 1 hides the cycling actions. If the profile is not a HIDProfile
        // or its device not a HIDMouse, they stay visible.
        if (m != null && m.OnboardProfilesInfo.profile_count < 2)
        {
          // Only display profile cycling on devices that have more than one profile
          displayProfileCyclingActions = false;
        }
      }


      // Copy everything into a cache
      foreach (ComboSelectDataItem action in actions)
      {
        HIDAction a = action as HIDAction;
        if (!displayProfileCyclingActions && a != null
          && a.Macro != null
          && a.Macro.button_behavior == logi.hidppio.Feature8100.BUTTON_BEHAVIOR.FUNCTION_EXECUTION
          &&
            (a.Macro.function_opcode == logi.hidppio.Feature8100.FUNCTION_OPCODES.CYCLE_PROFILES
            || a.Macro.function_opcode == logi.hidppio.Feature8100.FUNCTION_OPCODES.SELECT_PREVIOUS_PROFILE
            || a.Macro.function_opcode == logi.hidppio.Feature8100.FUNCTION_OPCODES.SELECT_NEXT_PROFILE))
        {
          // Don't display profile cycling actions unless the device we're currently editing can cycle between profiles
          continue;
        }

        // Items already in the list are skipped, so each item appears only once in the combo.
        if (!ActionsComboSelectItems.Contains(action))
        {
          ActionsComboSelectItems.Add(action);
        }
      }
    }

    private void onAssignmentStaticActionSelected(Action action)
    {
      // The lock ignores re-entrant selections while the new action is being added and selected
      // below.
      if (action == null || _assignmentStaticActionSelectedLock)
      {
        return;
      }

      if (action.ID == (int) staticActions.NEW_KEYSTROKE)
      {
        _assignmentStaticActionSelectedLock = true;

        // The new action must be appended last, because the duplicate check in onKeyPressCallback
        // relies on that position.
        HIDAction a = new HIDAction(0, 0, null);
        HIDAction prevAction = _assignment.Action as HIDAction;

        _assignment.Actions.Add(a);
        GenerateAssignmentCache();
        ComboSelectItem = a;

        // We want to trigger the assignment action list changed event to let
        // the KeyAssigment editor know that the info panel needs updating
        triggerAssignmentActionListChangedEvent(a, IsRecording, ProfileCycleWarning);
        _assignmentStaticActionSelectedLock = false;

        // This runs after the lock is released. Its 125 ms sleep blocks the caller's thread.
        recordKeystroke(a, prevAction);
      }
    }

    private void recordKeystroke(HIDAction action, HIDAction previousAction = null)
    {
      // Short delay before taking over the key capture
      Thread.Sleep(125);

      // Show an indicator on the gui that we're recording key presses now
      IsRecording = true;

      // Recording cancel as an option if e.g. an inactivity timeout is reached
      _recordingTaskCancellationTokenSource = new CancellationTokenSource();
      CancellationToken cancellationToken = _recordingTaskCancellationTokenSource.Token;

      // key_code and consumer_key stay 0 until a key is captured, and the timeout path treats
      // both 0 as nothing recorded.
      action.Macro.button_behavior = logi.hidppio.Feature8100.BUTTON_BEHAVIOR.REMAPPING;
      action.Macro.remapping_opcode = logi.hidppio.Feature8100.REMAPPING_OPCODES.MAPPED_TO_STANDARD_KEY;

      InterceptKeys.Instance.StartListener();
      InterceptKeys.Instance.OnKeyPress += onKeyPressCallback;

      // Schedule a cancel task after inactivity timeout

      _ = Task.Factory.StartNew(async () =>
      {
        try
        {
          // The wait ends after 5000 ms, on a key press, or when the selection changes.
          // stopRecording runs in every case, so it can run twice per recording.
          await Task.Delay(5000, cancellationToken);
        }
        catch (TaskCanceledException) { }

        stopRecording();

        if (action.Macro.key_code == 0 && action.Macro.consumer_key == 0)
        {
          // Remove the action from the assignment (since we never recorded a hid code)
          _assignment.Actions.Remove(action);
          // This runs on a thread-pool thread, so the bound collection is changed through the
          // dispatcher.
          System.Windows.Application.Current.Dispatcher.Invoke(() => ActionsComboSelectItems.Remove(action));

          // Revert back to previous selected action
          ComboSelectItem = previousAction;
          triggerAssignmentActionListChangedEvent(
            previousAction,
            IsRecording,
            ProfileCycleWarning);
        }
      });
    }

    private void onKeyPressCallback(object sender, InterceptKeys.KeyPressArgs e)
    {
      // Keys are recorded into whatever is currently selected, which is normally the action just
      // added for the new keystroke.
      HIDAction action = ComboSelectItem as HIDAction;

      if (action == null)
      {
        return;
      }

      // Most modifier flags take roughly the same layout as required 
      // by the device, but since I can't trust that to be the case, it
      // will always have this hard-coded step.
      action.Macro.modifier = 0;
      if ((e.Modifiers & (int) InterceptKeys.HookMod.MOD_CONTROL) > 0)
      {
        action.Macro.modifier += (int) HIDModifierKey.CTRL_LEFT;
      }
      if ((e.Modifiers & (int) InterceptKeys.HookMod.MOD_RCONTROL) > 0)
      {
        action.Macro.modifier += (int) HIDModifierKey.CTRL_RIGHT;
      }
      if ((e.Modifiers & (int) InterceptKeys.HookMod.MOD_ALT) > 0)
      {
        action.Macro.modifier += (int) HIDModifierKey.ALT_LEFT;
      }
      if ((e.Modifiers & (int) InterceptKeys.HookMod.MOD_RALT) > 0)
      {
        action.Macro.modifier += (int) HIDModifierKey.ALT_RIGHT;
      }
      if ((e.Modifiers & (int) InterceptKeys.HookMod.MOD_SHIFT) > 0)
      {
        action.Macro.modifier += (int) HIDModifierKey.SHIFT_LEFT;
      }
      if ((e.Modifiers & (int) InterceptKeys.HookMod.MOD_RSHIFT) > 0)
      {
        action.Macro.modifier += (int) HIDModifierKey.SHIFT_RIGHT;
      }
      if ((e.Modifiers & (int) InterceptKeys.HookMod.MOD_LWIN) > 0)
      {
        action.Macro.modifier += (int) HIDModifierKey.WIN_LEFT;
      }
      if ((e.Modifiers & (int) InterceptKeys.HookMod.MOD_RWIN) > 0)
      {
        action.Macro.modifier += (int) HIDModifierKey.WIN_RIGHT;
      }

      // We need to normalize the scan codes based on their KeyCode first
      int normalizedScanCode = e.ScanCode;
      // These three keys get fixed scan codes before the table lookup; every other key uses its
      // scan code unchanged.
      switch (e.KeyCode)
      {
        case Key.Cancel:
          normalizedScanCode = 0xE046;
          break;
        case Key.Pause:
          normalizedScanCode = 0xE11D;
          break;
        case Key.NumLock:
          normalizedScanCode = 0x45;
          break;
      }

      lock (HIDConsumerDevice.Instance)
      {
        // We need to ensure that the scan code we received from the keyboard
        // has a translation to a HID consumer code first
        if (!HIDConsumerDevice.Instance.ScanCode.ContainsKey(normalizedScanCode))
        {
          Console.WriteLine("Unidentified scan code received, no HID Code mapping. Modifiers={0} Key={1} ScanCode={2}", e.Modifiers, e.KeyCode, e.ScanCode);
        }
        else
        {
          // The keycode.hidpage is unused in 99% of cases, but it's there for the remaining 1% of keys
          HIDConsumerDevice.HIDScanCode hidScanCode = HIDConsumerDevice.Instance.ScanCode[normalizedScanCode];
          Console.WriteLine("Key captured Modifiers={0} Key={1} ScanCode={2}, HID Page={3}, HID Code={4}, HID Descr={5}", e.Modifiers, e.KeyCode, e.ScanCode, hidScanCode.HIDPage, hidScanCode.HIDCode, hidScanCode.KeyName);

          // Page 7 is the keyboard/keypad usage page
          if (hidScanCode.HIDPage != 7)
          {
            action.Macro.remapping_opcode = logi.hidppio.Feature8100.REMAPPING_OPCODES.MAPPED_TO_CONSUMER_KEY;
            // << binds tighter than |, so the page goes in the high byte. For example, page 0x0C
            // with code 0xE9 gives 0x0CE9.
            action.Macro.consumer_key = hidScanCode.HIDPage << 8 | hidScanCode.HIDCode;
          }
          else
          {
            action.Macro.key_code = hidScanCode.HIDCode;
          }

          // Check if the assignment we recorded matches any existing assignments that they might have
          // if so use that assignment instead and remove the new one.
          bool existingActionFound = false;
          int idx = 0;
          foreach (OnboardMemoryManager.Models.Action existing in _assignment.Actions)
          {
            HIDAction existingAction = existing as HIDAction;
            // The last entry is excluded because it is the action being recorded, which
            // onAssignmentStaticActionSelected always appends to the end.
            if (existingAction != null && idx != _assignment.Actions.Count() - 1 && existingAction.Macro == action.Macro)
            {
              // Ugly hack, this assumes a structure whereby the currently added/edited action is always last in the list
              // which works because we always add to the end and sort afterwards if an existing action already exists
              _assignment.Actions.RemoveAt((_assignment.Actions.Count - 1) < 0 ? 0 : (_assignment.Actions.Count - 1));

              // Use the existing action instead
              action = existingAction;
              existingActionFound = true;
              break;
            }
            idx++;
          }

          if (!existingActionFound)
          {
            // Add it to the combo box. Keep a reference to it so we can clean it up later, otherwise
            // with the way ComboSelects work we could potentially have a lot of garbage in the
            // user's list of keys if they make enough mistakes
            while (_assignmentStack.Count() >= _assignmentStackSize)
            {
              HIDAction removedItem = _assignmentStack.Dequeue();
              _assignment.Actions.Remove(removedItem);
              System.Windows.Application.Current.Dispatcher.Invoke(() => ActionsComboSelectItems.Remove(removedItem));
            }

            _assignmentStack.Enqueue(action);
            action.RegenerateTitle(); // Set the keyName
            OnPropertyChanged("Action");
          }
          else
          {
            action.RegenerateTitle(); // Set the edited action to use the existing action's title
            // IsRecording is still true here, so this setter cancels the timeout and calls
            // stopRecording before switching to the existing action; stopRecording then runs again
            // after the lock.
            ComboSelectItem = action; // Switch to the found action instead

            GenerateAssignmentCache();
            OnPropertyChanged("Action");

            // 100% DO NOT DELETE THIS LINE, it fixes very weird behaviour of ComboSelect caused by calling GenerateAssignmentCache() which I can't explain completely
            triggerAssignmentActionListChangedEvent(action, IsRecording, ProfileCycleWarning);
          }
        }
      }

      if (_recordingTaskCancellationTokenSource != null)
      {
        // Cancelling ends the timeout task's wait at once. It then stops recording and, if
        // nothing was recorded into the action above, removes the new action, as happens when
        // the scan code has no mapping.
        _recordingTaskCancellationTokenSource.Cancel();
      }

      // Recording always stops after the first key, whether or not it had a mapping.
      stopRecording();
    }

    private void stopRecording()
    {
      InterceptKeys.Instance.OnKeyPress -= onKeyPressCallback;
      InterceptKeys.Instance.StopListener();

      IsRecording = false;

      triggerAssignmentActionListChangedEvent(_assignment.Action, IsRecording, ProfileCycleWarning);
    }

    private void triggerAssignmentActionListChangedEvent(Action action, bool isRecording, bool profileCycleWarning)
    {
      // Invoke is synchronous, so handlers have run on the UI thread before this returns.
      System.Windows.Application.Current.Dispatcher.Invoke(() =>
      {
        AssignmentActionListChangedEventArgs args = new AssignmentActionListChangedEventArgs();
        args.Action = action;
        args.IsRecording = isRecording;
        args.ProfileCycleWarning = profileCycleWarning;
        this.AssignmentActionListChanged.Invoke(this, args);
      });
    }

    public ComboSelectDataItem ComboSelectItem
    {
      get
      {
        return _assignment.Action;
      }
      set
      {
        if (value != _assignment.Action)
        {
          if (IsRecording)
          { // Ensure that we cancel any pending recording if the user selects a different action
            if (_recordingTaskCancellationTokenSource != null)
            {
              _recordingTaskCancellationTokenSource.Cancel();
            }

            stopRecording();
          }

          // A HIDAction becomes the model's action. Other non-null items go to the static-action
          // handler, where anything that is not an Action arrives as null and is ignored. Null
          // clears the model's action without notifying.
          if (value as HIDAction != null)
          {
            _assignment.Action = value as Action;
            CheckProfileCycleWarning();
            OnPropertyChanged("ComboSelectItem");
          }
          else if (value != null)
          {
            onAssignmentStaticActionSelected(value as Action);
            OnPropertyChanged("ComboSelectItem");
          }
          else
          {
            _assignment.Action = value as Action;
          }
        }
      }
    }

    /// <summary>
    /// The row of profile that stands for a's button. Rows are found by their button index, which
    /// for the button group's rows is not their position.
    /// </summary>
    private static Assignment RowFor(HIDProfile profile, HIDAssignment a)
    {
      return (a.isGshift ? profile.GShiftAssignments : profile.Assignments).First(row => (row.Model as HIDAssignment).Index == a.Index);
    }

    /// <summary>
    /// The warning is set when, for this button index on the same G-shift side, at least one
    /// enabled profile has a profile-cycling function and at least one has anything else. For
    /// example, with three enabled profiles where button 4 cycles in two and types a key in one,
    /// all three get the flag.
    /// </summary>
    public void CheckProfileCycleWarning()
    {
      HIDAssignment c = _assignment as HIDAssignment;

      if (c == null)
      {
        return;
      }

      HIDProfile p = _profile as HIDProfile;

      if (p == null)
      {
        return;
      }

      HIDDevice d = p.Device as HIDDevice;

      if (d == null)
      {
        return;
      }

      // Go through all enabled profiles and get this assignment from them
      IEnumerable<Assignment> assignments = d.Profiles.OfType<HIDProfile>()
        .Where(profile => profile.Enabled)
        .Select(profile => RowFor(profile, c));

      // Then get the model, isn't there a better way for this? :(
      IEnumerable<HIDAssignment> hidAssignments = assignments.Select(a => a.Model).OfType<HIDAssignment>();

      // Then get the model actions
      IEnumerable<HIDAction> buttons = hidAssignments.Select(a => a.Action).OfType<HIDAction>();

      // Then filter anything that has a profile cycling command
      bool anyActionCyclesProfiles = buttons
        .Any(button =>
        {
          bool isFunctionExecution = button.Macro.button_behavior == logi.hidppio.Feature8100.BUTTON_BEHAVIOR.FUNCTION_EXECUTION;
          bool isProfileCyling = button.Macro.function_opcode == logi.hidppio.Feature8100.FUNCTION_OPCODES.CYCLE_PROFILES
            || button.Macro.function_opcode == logi.hidppio.Feature8100.FUNCTION_OPCODES.SELECT_NEXT_PROFILE
            || button.Macro.function_opcode == logi.hidppio.Feature8100.FUNCTION_OPCODES.SELECT_PREVIOUS_PROFILE;

          return isFunctionExecution && isProfileCyling;
        });

      // Then filter anything that doesn't do profile cycling
      bool anyActionDoesNotCycleProfiles = buttons
        .Any(button =>
        {
          bool isFunctionExecution = button.Macro.button_behavior == logi.hidppio.Feature8100.BUTTON_BEHAVIOR.FUNCTION_EXECUTION;
          bool isProfileCyling = button.Macro.function_opcode == logi.hidppio.Feature8100.FUNCTION_OPCODES.CYCLE_PROFILES
            || button.Macro.function_opcode == logi.hidppio.Feature8100.FUNCTION_OPCODES.SELECT_NEXT_PROFILE
            || button.Macro.function_opcode == logi.hidppio.Feature8100.FUNCTION_OPCODES.SELECT_PREVIOUS_PROFILE;

          return !isFunctionExecution || !isProfileCyling;
        });

      // Combine them and set the flag
      bool shouldDisplayProfileCyclingWarning = anyActionCyclesProfiles && anyActionDoesNotCycleProfiles;

      // Odd lineup, but it's so the updates don't get fired if the value isn't actually going to change, preventing infinite updates.
      bool shouldUpdateAssignments = ProfileCycleWarning != shouldDisplayProfileCyclingWarning;

      // Update the actual assignments
      hidAssignments.ToList().ForEach(a => a.ProfileCycleWarning = shouldDisplayProfileCyclingWarning);

      // And notify the parent that the profile additional profiles need to update to reflect the change of the original profile
      if (shouldUpdateAssignments)
      {
        assignments.ToList().ForEach(a => a.OnPropertyChanged("ProfileCycleWarning"));
      }
    }

    /// <summary>
    /// This assigns one profile-cycling action to this button in every enabled profile, so all of
    /// them share the same action instance. Macros with the same HashMacro collapse into one entry,
    /// and a later profile overwrites an earlier one.
    /// </summary>
    public void FixProfileCycleWarning()
    {
      HIDAssignment a = _assignment as HIDAssignment;

      if (a == null)
      {
        return;
      }

      HIDProfile p = _profile as HIDProfile;

      if (p == null)
      {
        return;
      }

      HIDDevice d = p.Device as HIDDevice;

      if (d == null)
      {
        return;
      }

      // No LINQ used here because modifying collections while enumerating them is undefined
      Dictionary<int, HIDAction> uniqueActions = new Dictionary<int, HIDAction>();

      // Get a list of unique actions
      foreach (var deviceProfile in d.Profiles)
      {
        HIDProfile profile = deviceProfile as HIDProfile;

        if (profile == null || !profile.Enabled)
        {
          continue;
        }

        HIDAssignment profileAssignment = RowFor(profile, a).Model as HIDAssignment;

        if (profileAssignment != null && profileAssignment.Action as HIDAction != null)
        {
          HIDAction actionToAdd = profileAssignment.Action as HIDAction;
          uniqueActions[logi.hidppio.Feature8100.HashMacro(actionToAdd.Macro)] = actionToAdd;
        }
      }

      // Then filter anything that has a profile cycling command
      // Use the first one we find
      HIDAction newAction = null;
      foreach (KeyValuePair<int, HIDAction> button in uniqueActions)
      {
        bool isFunctionExecution = button.Value.Macro.button_behavior == logi.hidppio.Feature8100.BUTTON_BEHAVIOR.FUNCTION_EXECUTION;
        bool isProfileCyling = button.Value.Macro.function_opcode == logi.hidppio.Feature8100.FUNCTION_OPCODES.CYCLE_PROFILES
          || button.Value.Macro.function_opcode == logi.hidppio.Feature8100.FUNCTION_OPCODES.SELECT_NEXT_PROFILE
          || button.Value.Macro.function_opcode == logi.hidppio.Feature8100.FUNCTION_OPCODES.SELECT_PREVIOUS_PROFILE;

        if (isFunctionExecution && isProfileCyling)
        {
          newAction = button.Value;
          break;
        }
      }

      // If no enabled profile has a cycling action on this button, nothing is changed and no
      // events fire.
      if (newAction == null)
      {
        // This should never happen
        System.Console.WriteLine("Failed to find any qualifying profile cycling command");
        return;
      }

      // Go through all enabled profiles and get this assignment from them
      foreach (var deviceProfile in d.Profiles)
      {
        HIDProfile profile = deviceProfile as HIDProfile;

        if (profile == null || !profile.Enabled)
        {
          continue;
        }

        HIDAssignment profileAssignment = RowFor(profile, a).Model as HIDAssignment;

        if (profileAssignment != null)
        {
          profileAssignment.ProfileCycleWarning = false;
          profileAssignment.Action = newAction;
        }
      }

      // And notify the parent that the profile additional profiles need to update to reflect the change of the original profile
      OnPropertyChanged("ProfileCycleWarning");
      OnPropertyChanged("ComboSelectItem");
    }

    public ObservableCollection<ComboSelectDataItem> ActionsComboSelectItems
    {
      get
      {
        return _assignments;
      }
      set
      {
        if (value != _assignments)
        {
          _assignments = value;

          OnPropertyChanged("ActionsComboSelectItems");
        }
      }
    }

    public bool IsRecording
    {
      get
      {
        return _isRecording;
      }
      set
      {
        if (value != _isRecording)
        {
          _isRecording = value;
          OnPropertyChanged("IsRecording");
          triggerAssignmentActionListChangedEvent(_assignment.Action, value, ProfileCycleWarning);
        }
      }
    }

    public bool IsEnabled
    {
      get
      {
        return _assignment.IsEnabled;
      }
      set
      {
        if (value != _assignment.IsEnabled)
        {
          _assignment.IsEnabled = value;
          OnPropertyChanged("IsEnabled");
        }
      }
    }

    public bool ProfileCycleWarning
    {
      get
      {
        return _assignment.ProfileCycleWarning;
      }
      set
      {
        if (value != _assignment.ProfileCycleWarning)
        {
          _assignment.ProfileCycleWarning = value;
          OnPropertyChanged("ProfileCycleWarning");
          triggerAssignmentActionListChangedEvent(_assignment.Action, IsRecording, value);
        }
      }
    }

    public string ButtonIndexLabel { get { return VisibleIndex.ToString() ?? ""; } }
    public int VisibleIndex
    {
      get
      {
        return _assignment.VisibleIndex;
      }
      set
      {
        if (value != _assignment.VisibleIndex)
        {
          _assignment.VisibleIndex = value;
          OnPropertyChanged("VisibleIndex");
        }
      }
    }

    public OnboardMemoryManager.Models.Assignment Model
    {
      get
      {
        return _assignment;
      }
    }
  }
}
