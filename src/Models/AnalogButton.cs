/*
 * AnalogButton holds one analog button's settings. It passes actuation point, sensitivity and
 * haptic level through optional clamp functions and raises a change notification only when a
 * stored value actually changes. AnalogButtons groups the live buttons with their metadata, their
 * configurable copies and a master mix value, and Initialize links each copy to its source.
 * AnalogSelection is not a type here; AnalogButtonSelection is a view over the first two buttons
 * of the collection that reads from and writes to the left button, the right button or both,
 * depending on Target. It subscribes to each button in its constructor and re-raises changes that
 * concern the current target, so it must be disposed to detach. AnalogMetadata carries the
 * device's resolutions and fixed minimum values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using logi.hidppio;

namespace OnboardMemoryManager.Models
{
    public class AnalogButtonSelection : INotifyPropertyChanged, IDisposable
    {
        private readonly AnalogButtons _analogButtons;
        /// <summary>
        /// Decides which buttons reads and writes go to.
        /// </summary>
        private AnalogButtonTarget _target;
        /// <summary>
        /// The most recent single side. Under All it picks the button whose values are shown (see
        /// RepresentativeButton).
        /// </summary>
        private AnalogButtonTarget _lastSingleTarget;

        public AnalogButtonSelection(
            AnalogButtons analogButtons,
            AnalogButtonTarget target = AnalogButtonTarget.All,
            AnalogButtonTarget lastSingleTarget = AnalogButtonTarget.Left)
        {
            _analogButtons = analogButtons;
            _target = target;
            // Starting on one side makes that side the remembered one; starting on All keeps the
            // passed default.
            _lastSingleTarget = target != AnalogButtonTarget.All ? target : lastSingleTarget;

            // Only the buttons present at this moment are watched. Dispose detaches from whatever
            // the collection holds when it runs.
            foreach (AnalogButton button in _analogButtons.AnalogButtonsCollection)
            {
                button.PropertyChanged += OnUnderlyingButtonPropertyChanged;
            }
        }

        /// <summary>
        /// Removes the handlers so the buttons' events no longer reference this selection.
        /// </summary>
        public void Dispose()
        {
            foreach (AnalogButton button in _analogButtons.AnalogButtonsCollection)
            {
                button.PropertyChanged -= OnUnderlyingButtonPropertyChanged;
            }
        }

        private void OnUnderlyingButtonPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any sender other than the first button counts as the right side.
            bool isLeft = ReferenceEquals(sender, LeftButton);
            // A change is forwarded when it concerns the targeted side; under All every change is
            // forwarded.
            if (Target == AnalogButtonTarget.All || (Target == AnalogButtonTarget.Left && isLeft) ||
                (Target == AnalogButtonTarget.Right && !isLeft))
            {
                OnPropertyChanged(e.PropertyName);
            }

            // No HasMixed flag compares KeyTravel, so travel updates have no reason to refresh the
            // mixed flags.
            if (e.PropertyName == nameof(AnalogButton.KeyTravel))
            {
                return;
            }

            // HasMixedValue returns false unless the target is All, so the flags can only change
            // there.
            if (Target == AnalogButtonTarget.All)
            {
                RaiseMixedFlagsChanged();
            }
        }

        private void RaiseMixedFlagsChanged()
        {
            foreach (string name in s_mixedProperties)
            {
                OnPropertyChanged(name);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The first button of the collection, or null when the collection is empty.
        /// </summary>
        private AnalogButton LeftButton
        {
            get { return _analogButtons.AnalogButtonsCollection.Count > 0 ? _analogButtons.AnalogButtonsCollection[0] : null; }
        }

        /// <summary>
        /// The second button, or null when there are fewer than two.
        /// </summary>
        private AnalogButton RightButton
        {
            get { return _analogButtons.AnalogButtonsCollection.Count > 1 ? _analogButtons.AnalogButtonsCollection[1] : null; }
        }

        /// <summary>
        /// The button whose values the single-valued getters show.
        /// </summary>
        private AnalogButton RepresentativeButton
        {
            get
            {
                if (_target == AnalogButtonTarget.Left)
                {
                    return LeftButton;
                }

                if (_target == AnalogButtonTarget.Right)
                {
                    return RightButton;
                }

                // Under All this uses the remembered side, falling back to the left button. For
                // example, if the remembered side is Right but only one button exists, RightButton
                // is null and the left one is shown.
                return (_lastSingleTarget == AnalogButtonTarget.Right ? RightButton : null) ?? LeftButton;
            }
        }

        public AnalogButtonTarget Target
        {
            get => _target;
            // A new target can change every shown value, so Target, every dependent property and
            // the mixed flags are all raised, in that order.
            set
            {
                if (_target != value)
                {
                    _target = value;
                    if (value != AnalogButtonTarget.All)
                    {
                        _lastSingleTarget = value;
                    }

                    OnPropertyChanged(nameof(Target));
                    foreach (string name in s_dependentProperties)
                    {
                        OnPropertyChanged(name);
                    }

                    RaiseMixedFlagsChanged();
                }
            }
        }

        public AnalogButtonTarget LastSingleTarget => _lastSingleTarget;

        public string ButtonLabel
        {
            get
            {
                switch (Target)
                {
                    case AnalogButtonTarget.Left:
                        return Properties.Resources.HITS_Target_Left;
                    case AnalogButtonTarget.Right:
                        return Properties.Resources.HITS_Target_Right;
                    case AnalogButtonTarget.All:
                        return Properties.Resources.HITS_Target_All;
                    default:
                        // Only an enum value outside the three names reaches this throw.
                        throw new ArgumentOutOfRangeException(nameof(Target), Target, null);
                }
            }
        }

        public int ActuationPoint
        {
            // Reads 0 when no button exists. Writes go to each targeted button, and each button
            // clamps the value on its own.
            get => RepresentativeButton?.ActuationPoint ?? 0;
            set => ApplyToTargets(button => button.ActuationPoint = value);
        }

        public bool IsRapidTriggerEnabled
        {
            get
            {
                // Under All with both buttons present, the toggle reads on only when both are on.
                // For example, left on and right off reads false.
                if (_target == AnalogButtonTarget.All && LeftButton != null && RightButton != null)
                {
                    return LeftButton.IsRapidTriggerEnabled && RightButton.IsRapidTriggerEnabled;
                }

                return RepresentativeButton?.IsRapidTriggerEnabled ?? false;
            }
            set
            {
                // While the sides differ, setting false is ignored. The mixed state is therefore
                // resolved only by turning both sides on.
                if (HasMixedRapidTriggerEnabled && !value)
                {
                    return;
                }

                ApplyToTargets(button => button.IsRapidTriggerEnabled = value);
            }
        }

        public int RapidTriggerSensitivity
        {
            get => RepresentativeButton?.RapidTriggerSensitivity ?? 0;
            set => ApplyToTargets(button => button.RapidTriggerSensitivity = value);
        }

        public int HapticLevel
        {
            get => RepresentativeButton?.HapticLevel ?? 0;
            set => ApplyToTargets(button => button.HapticLevel = value);
        }

        public int SavedActuationPoint => RepresentativeButton?.SavedActuationPoint ?? 0;

        public int SavedRapidTriggerSensitivity => RepresentativeButton?.SavedRapidTriggerSensitivity ?? 0;

        public int SavedHapticLevel => RepresentativeButton?.SavedHapticLevel ?? 0;

        public double KeyTravel
        {
            get
            {
                if (_target == AnalogButtonTarget.All)
                {
                    // Under All this shows the larger travel, with a missing button counting as 0.
                    // For example, left 30 and right 45 gives 45.
                    return Math.Max(LeftButton?.KeyTravel ?? 0u, RightButton?.KeyTravel ?? 0u);
                }

                return RepresentativeButton?.KeyTravel ?? 0u;
            }
        }

        public bool HasMixedActuationPoint => HasMixedValue(button => button.ActuationPoint);

        public bool HasMixedRapidTriggerSensitivity => HasMixedValue(button => button.RapidTriggerSensitivity);

        public bool HasMixedRapidTriggerEnabled => HasMixedValue(button => button.IsRapidTriggerEnabled);

        public bool HasMixedHapticLevel => HasMixedValue(button => button.HapticLevel);

        /// <summary>
        /// True only under All with both buttons present and the two read values unequal by default
        /// equality.
        /// </summary>
        private bool HasMixedValue<T>(Func<AnalogButton, T> read)
        {
            if (_target != AnalogButtonTarget.All || LeftButton == null || RightButton == null)
            {
                return false;
            }

            return !EqualityComparer<T>.Default.Equals(read(LeftButton), read(RightButton));
        }

        /// <summary>
        /// Left writes only the left button, Right only the right, and All writes left and then
        /// right. Missing buttons are skipped.
        /// </summary>
        private void ApplyToTargets(Action<AnalogButton> apply)
        {
            if (_target != AnalogButtonTarget.Right && LeftButton != null)
            {
                apply(LeftButton);
            }

            if (_target != AnalogButtonTarget.Left && RightButton != null)
            {
                apply(RightButton);
            }
        }

        /// <summary>
        /// Every property whose value depends on the target must be listed here; otherwise its
        /// bindings keep the old side's value after Target changes.
        /// </summary>
        private static readonly string[] s_dependentProperties =
        {
            nameof(ActuationPoint),
            nameof(RapidTriggerSensitivity),
            nameof(IsRapidTriggerEnabled),
            nameof(HapticLevel),
            nameof(KeyTravel),
            nameof(ButtonLabel),
            nameof(SavedActuationPoint),
            nameof(SavedRapidTriggerSensitivity),
            nameof(SavedHapticLevel),
        };

        /// <summary>
        /// The flags raised together by RaiseMixedFlagsChanged.
        /// </summary>
        private static readonly string[] s_mixedProperties =
        {
            nameof(HasMixedActuationPoint),
            nameof(HasMixedRapidTriggerSensitivity),
            nameof(HasMixedRapidTriggerEnabled),
            nameof(HasMixedHapticLevel),
        };
    }

    public class AnalogButtons
    {
        public ObservableCollection<AnalogButton> AnalogButtonsCollection { get; }
        public AnalogMetadata Metadata { get; }
        /// <summary>
        /// Copies of the buttons for the settings UI, in the same order.
        /// </summary>
        public ObservableCollection<AnalogButton> ConfigurableButtons { get; }

        /// <summary>
        /// Whether the profile is active, so the UI shows live key travel.
        /// </summary>
        public bool ActivateUI { get; set; }

        private byte _masterMix;

        /// <summary>
        /// Raised when MasterMix takes a new value.
        /// </summary>
        public event EventHandler MasterMixChanged;

        /// <summary>
        /// MasterMixChanged fires only on a real change; assigning the current value raises
        /// nothing.
        /// </summary>
        public byte MasterMix
        {
            get => _masterMix;
            set
            {
                if (_masterMix != value)
                {
                    _masterMix = value;
                    MasterMixChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// This constructor leaves ConfigurableButtons null; only the capabilities constructor sets
        /// it, and Initialize reads its Count.
        /// </summary>
        public AnalogButtons(ObservableCollection<AnalogButton> analogButtonsCollection, AnalogMetadata metadata)
        {
            AnalogButtonsCollection = analogButtonsCollection;
            Metadata = metadata;
        }

        /// <summary>
        /// The metadata comes from the resolutions in the device's capabilities.
        /// </summary>
        public AnalogButtons(Feature1B0C.Capabilities capabilities, ObservableCollection<AnalogButton> analogButtonsCollection,
            ObservableCollection<AnalogButton> configurableButtons)
            : this(analogButtonsCollection, new AnalogMetadata((uint)capabilities.analog_button_level_resolution,
                (uint)capabilities.haptics_resolution, (uint)capabilities.rt_sensitivity_resolution))
        {
            ConfigurableButtons = configurableButtons;
        }

        /// <summary>
        /// Makes each configurable copy follow every later change of the button it was cloned
        /// from, so the UI shows what the profile sets. Edits to a copy do not flow back.
        /// </summary>
        public void Initialize()
        {
            // Pairs the two lists by index up to the shorter one; buttons beyond that length stay
            // unlinked.
            for (int i = 0; i < AnalogButtonsCollection.Count && i < ConfigurableButtons.Count; i++)
            {
                AnalogButton source = AnalogButtonsCollection[i];
                AnalogButton copy = ConfigurableButtons[i];
                // Any property change of the source copies all five values, including changes that
                // do not touch them, such as ButtonId or Save. Each call to Initialize adds
                // another handler per pair.
                source.PropertyChanged += (sender, e) =>
                {
                    // The copy's setters run its own clamp functions, which Clone carries over
                    // from the source, and raise only where a value differs.
                    copy.ActuationPoint = source.ActuationPoint;
                    copy.IsRapidTriggerEnabled = source.IsRapidTriggerEnabled;
                    copy.RapidTriggerSensitivity = source.RapidTriggerSensitivity;
                    copy.HapticLevel = source.HapticLevel;
                    copy.KeyTravel = source.KeyTravel;
                };
            }
        }
    }

    /// <summary>
    /// Resolutions read from the device capabilities, plus fixed minimums.
    /// </summary>
    public class AnalogMetadata
    {
        public AnalogMetadata(uint analogButtonLevelResolution, uint hapticsResolution,
            uint rapidTriggerSensitivityResolution)
        {
            AnalogButtonLevelResolution = analogButtonLevelResolution;
            HapticsResolution = hapticsResolution;
            RapidTriggerSensitivityResolution = rapidTriggerSensitivityResolution;
        }

        public uint AnalogButtonLevelResolution { get; }

        public uint HapticsResolution { get; }

        public uint RapidTriggerSensitivityResolution { get; }

        /// <summary>
        /// The minimum constants exposed as double-valued instance properties.
        /// </summary>
        public double AnalogButtonLevelMinDouble => AnalogButtonLevelMin;

        public double HapticLevelMinDouble => HapticLevelMin;

        public double RapidTriggerSensitivityMinDouble => RapidTriggerSensitivityMin;

        public const uint AnalogButtonLevelMin = 1;

        public const uint HapticLevelMin = 0;

        public const uint RapidTriggerSensitivityMin = 1;
    }

    public class AnalogButton : INotifyPropertyChanged
    {
        private uint _buttonId;
        private int _actuationPoint;
        private bool _isRapidTriggerEnabled;
        private int _rapidTriggerSensitivity;
        private int _hapticLevel;
        private uint _keyTravel;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A copy with the same values and clamps but without the original's listeners.
        /// </summary>
        public AnalogButton Clone()
        {
            // MemberwiseClone copies every field, including the clamp delegates, the saved values
            // and the event's delegate field. That field is cleared so the source's listeners do
            // not hear the clone.
            AnalogButton clone = (AnalogButton)MemberwiseClone();
            clone.PropertyChanged = null;
            return clone;
        }

        public uint ButtonId
        {
            get => _buttonId;
            set
            {
                if (_buttonId != value)
                {
                    _buttonId = value;
                    OnPropertyChanged(nameof(ButtonId));
                }
            }
        }

        /// <summary>
        /// Optional clamps; when one is null, its setter stores the value as given.
        /// </summary>
        internal Func<int, int> ClampActuationPoint { get; set; }

        internal Func<int, int> ClampRapidTriggerSensitivity { get; set; }

        internal Func<int, int> ClampHapticLevel { get; set; }

        public int ActuationPoint
        {
            get => _actuationPoint;
            set
            {
                // The value is clamped before the comparison, so a value that clamps to the
                // current one raises nothing. For example, with a range 1..100 and a current value
                // of 100, setting 150 normalizes to 100 and raises no event.
                var normalized = ClampActuationPoint?.Invoke(value) ?? value;
                if (_actuationPoint != normalized)
                {
                    _actuationPoint = normalized;
                    OnPropertyChanged(nameof(ActuationPoint));
                }
            }
        }

        public bool IsRapidTriggerEnabled
        {
            get => _isRapidTriggerEnabled;
            set
            {
                if (_isRapidTriggerEnabled != value)
                {
                    _isRapidTriggerEnabled = value;
                    OnPropertyChanged(nameof(IsRapidTriggerEnabled));
                }
            }
        }

        public int RapidTriggerSensitivity
        {
            get => _rapidTriggerSensitivity;
            set
            {
                var normalized = ClampRapidTriggerSensitivity?.Invoke(value) ?? value;
                if (_rapidTriggerSensitivity != normalized)
                {
                    _rapidTriggerSensitivity = normalized;
                    OnPropertyChanged(nameof(RapidTriggerSensitivity));
                }
            }
        }

        public int HapticLevel
        {
            get => _hapticLevel;
            set
            {
                var normalized = ClampHapticLevel?.Invoke(value) ?? value;
                if (_hapticLevel != normalized)
                {
                    _hapticLevel = normalized;
                    OnPropertyChanged(nameof(HapticLevel));
                }
            }
        }

        /// <summary>
        /// What the profile held when it was loaded or saved, which a slider's Reset returns to.
        /// </summary>
        public int SavedActuationPoint { get; private set; }

        /// <summary>
        /// Like SavedActuationPoint, changed only by Save.
        /// </summary>
        public int SavedRapidTriggerSensitivity { get; private set; }

        public int SavedHapticLevel { get; private set; }

        /// <summary>
        /// Takes the current values as the saved ones.
        /// </summary>
        public void Save()
        {
            // The auto properties raise nothing themselves, so Save raises all three names, even
            // for values that did not change.
            SavedActuationPoint = ActuationPoint;
            SavedRapidTriggerSensitivity = RapidTriggerSensitivity;
            SavedHapticLevel = HapticLevel;
            OnPropertyChanged(nameof(SavedActuationPoint));
            OnPropertyChanged(nameof(SavedRapidTriggerSensitivity));
            OnPropertyChanged(nameof(SavedHapticLevel));
        }

        /// <summary>
        /// Unlike the settings, travel is stored without any clamp.
        /// </summary>
        public uint KeyTravel
        {
            get => _keyTravel;
            set
            {
                if (_keyTravel != value)
                {
                    _keyTravel = value;
                    OnPropertyChanged(nameof(KeyTravel));
                }
            }
        }
    }
}
