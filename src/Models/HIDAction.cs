/*
 * HIDAction wraps an OnboardMacro describing what a button does (a mouse button, a keyboard key, a
 * consumer key or a device function) together with a foreground brush. Its displayed title is
 * always rebuilt from the macro. The constructors build the macro from an opcode and a value, a
 * consumer key, a key code with modifiers, or a function opcode, or take a macro as given. The
 * catalogue constructor instead copies the macro and brush of an entry of
 * HIDActionsDefaults.Items. Key names come from HIDConsumerDevice.Instance.HidCode, read under a
 * lock on that instance. Equality compares macros only.
 */
using static logi.hidppio.Feature8100;
using OnboardMemoryManager.Helpers;
using System.Windows;
using System.Windows.Media;
using static OnboardMemoryManager.Models.HIDAction;

namespace OnboardMemoryManager.Models
{
    public class HIDAction : Action
    {
        /// <summary>
        /// The behaviour this action stands for, and the source of both Title and Equals.
        /// </summary>
        private OnboardMacro _macro;
        /// <summary>
        /// Set only by the catalogue constructor.
        /// </summary>
        private HIDAssignment _model;
        /// <summary>
        /// Stored as the macro's consumer_key by the multimedia catalogue entries.
        /// </summary>
        public enum CONSUMER_KEYS
        {
            PLAY_PAUSE = 0xCD,
            PREVIOUS_TRACK = 0xB6,
            NEXT_TRACK = 0xB5,
            MUTE = 0xE2,
            VOLUME_UP = 0xE9,
            VOLUME_DOWN = 0xEA
        }
        public HIDAction(REMAPPING_OPCODES opcode, uint value, Brush foreground = null)
        {
            _macro = new OnboardMacro()
            {
                button_behavior = BUTTON_BEHAVIOR.REMAPPING,
                remapping_opcode = opcode
            };
            // Only the field that matches the opcode receives the value; any other opcode drops it
            // and leaves just the behaviour and the opcode.
            switch (opcode)
            {
                case REMAPPING_OPCODES.GENERIC_MOUSE_BUTTON:
                    _macro.mouse_button = (int)value;
                    break;
                case REMAPPING_OPCODES.MAPPED_TO_STANDARD_KEY:
                    _macro.key_code = (int)value;
                    break;
                case REMAPPING_OPCODES.MAPPED_TO_CONSUMER_KEY:
                    _macro.consumer_key = (int)value;
                    break;
            }

            // With no brush passed, the application resource is looked up; FindResource throws
            // when the key is missing.
            Foreground = foreground == null ? (Brush)Application.Current.FindResource("ColorBrush.OnSurface") : foreground;
        }
        public HIDAction(CONSUMER_KEYS consumer_key, Brush foreground = null)
        {
            _macro = new OnboardMacro()
            {
                button_behavior = BUTTON_BEHAVIOR.REMAPPING,
                remapping_opcode = REMAPPING_OPCODES.MAPPED_TO_CONSUMER_KEY,
                consumer_key = (int)consumer_key
            };

            Foreground = foreground == null ? (Brush)Application.Current.FindResource("ColorBrush.OnSurface") : foreground;
        }
        /// <summary>
        /// The modifier is a bit mask that getTitleFromMacro decodes; the default of 0 shows no
        /// modifier.
        /// </summary>
        public HIDAction(int keycode, int modifier = 0, Brush foreground = null)
        {
            _macro = new OnboardMacro()
            {
                button_behavior = BUTTON_BEHAVIOR.REMAPPING,
                remapping_opcode = REMAPPING_OPCODES.MAPPED_TO_STANDARD_KEY,
                key_code = keycode,
                modifier = modifier
            };

            Foreground = foreground == null ? (Brush)Application.Current.FindResource("ColorBrush.OnSurface") : foreground;
        }
        /// <summary>
        /// enabled_profile appears only in the ENABLED_PROFILE_SPECIFIC_NUMBER title.
        /// </summary>
        public HIDAction(FUNCTION_OPCODES function, uint enabled_profile = 0, Brush foreground = null)
        {
            _macro = new OnboardMacro()
            {
                button_behavior = BUTTON_BEHAVIOR.FUNCTION_EXECUTION,
                function_opcode = function,
                enabled_profile = (int)enabled_profile
            };

            Foreground = foreground == null ? (Brush)Application.Current.FindResource("ColorBrush.OnSurface") : foreground;
        }
        public HIDAction(OnboardMacro macro, Brush foreground = null)
        {
            _macro = macro;

            Foreground = foreground == null ? (Brush)Application.Current.FindResource("ColorBrush.OnSurface") : foreground;
        }
        /// <summary>
        /// Builds the catalogue entry that actionValue names (see Action.GetAllEntries): the macro
        /// and brush of that entry of HIDActionsDefaults.Items, owned by the given assignment.
        /// secondName is not kept.
        /// </summary>
        public HIDAction(string name, string secondName, uint actionValue, HIDAssignment model)
        {
            // Each read of Items builds the whole catalogue anew. A value past its end makes the
            // List indexer throw.
            HIDAction entry = HIDActionsDefaults.Items[(int)actionValue];
            _macro = entry.Macro;
            _model = model;
            // The name goes through the inherited setter, but the getter below always rebuilds the
            // text from the macro.
            Title = name;

            Foreground = entry.Foreground;
        }
        /// <summary>
        /// The catalogue value of the default no-action entry.
        /// </summary>
        public static uint NO_ACTION
        {
            // FindIndex gives -1 when no entry matches, and the uint cast turns that into
            // uint.MaxValue.
            get => (uint)HIDActionsDefaults.Items.FindIndex((item) => item.Macro.button_behavior == BUTTON_BEHAVIOR.FUNCTION_EXECUTION && item.Macro.function_opcode == FUNCTION_OPCODES.NO_ACTION);
        }
        public override bool Equals(object obj)
        {
            HIDAction action = obj as HIDAction;
            if (action == null) return false;
            // Two actions are equal when their macros compare equal with ==, whatever their title,
            // brush or model.
            return Macro == action.Macro;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public OnboardMacro Macro
        {
            get => _macro;
            set => _macro = value;
        }
        /// <summary>
        /// The assignment whose list this action was built for; null for the other constructors.
        /// </summary>
        public HIDAssignment Model
        {
            get => _model;
        }
        public void RegenerateTitle()
        {
            Title = getTitleFromMacro();
        }
        public override string Title
        {
            get
            {
                return getTitleFromMacro();
            }
        }

        /// <summary>
        /// Chooses a resource string by behaviour and then by opcode; any unlisted combination
        /// gives Action_Invalid.
        /// </summary>
        private string getTitleFromMacro()
        {
            string title;
            switch (_macro.button_behavior)
            {
                default:
                    return Properties.Resources.Action_Invalid;
                case BUTTON_BEHAVIOR.EXECUTE_MACRO:
                    return Properties.Resources.Action_Macro_Unsupported;
                case BUTTON_BEHAVIOR.STOP_MACRO:
                    return Properties.Resources.Action_Stop_Macro;
                case BUTTON_BEHAVIOR.STOP_ALL_MACROS:
                    return Properties.Resources.Action_Stop_All_Macros;
                case BUTTON_BEHAVIOR.REMAPPING:
                    switch (_macro.remapping_opcode)
                    {
                        default:
                            return Properties.Resources.Action_Invalid;
                        case REMAPPING_OPCODES.GENERIC_MOUSE_BUTTON:
                            // Single-bit values name the known buttons. Any other non-zero value,
                            // for example 32, is formatted into Click_Generic, and 0 is invalid.
                            switch (_macro.mouse_button)
                            {
                                default:
                                    return string.Format(Properties.Resources.Click_Generic, _macro.mouse_button);
                                case 0:
                                    return Properties.Resources.Action_Invalid;
                                case 1:
                                    return Properties.Resources.Click_Primary;
                                case 2:
                                    return Properties.Resources.Click_Secondary;
                                case 4:
                                    return Properties.Resources.Click_Middle;
                                case 8:
                                    return Properties.Resources.Click_Back;
                                case 16:
                                    return Properties.Resources.Click_Forwards;
                            }
                        case REMAPPING_OPCODES.MAPPED_TO_STANDARD_KEY:
                            // Other code locking the same instance cannot run alongside this
                            // lookup.
                            lock (HIDConsumerDevice.Instance)
                            {
                                string modifier_title = "";
                                // Each modifier is recognised from either of two bits (Ctrl from
                                // 0x01 or 0x10, for example), and the names are joined in the
                                // order Ctrl, Alt, Gui, Shift. For example, 0x03 yields "Ctrl
                                // Shift".
                                if ((_macro.modifier & 0x01) > 0 || (_macro.modifier & 0x10) > 0)
                                {
                                    modifier_title += (modifier_title == "" ? "" : " ") + Properties.Resources.Action_Modifier_Ctrl;
                                }
                                if ((_macro.modifier & 0x04) > 0 || (_macro.modifier & 0x40) > 0)
                                {
                                    modifier_title += (modifier_title == "" ? "" : " ") + Properties.Resources.Action_Modifier_Alt;
                                }
                                if ((_macro.modifier & 0x08) > 0 || (_macro.modifier & 0x80) > 0)
                                {
                                    modifier_title += (modifier_title == "" ? "" : " ") + Properties.Resources.Action_Modifier_Gui;
                                }
                                if ((_macro.modifier & 0x02) > 0 || (_macro.modifier & 0x20) > 0)
                                {
                                    modifier_title += (modifier_title == "" ? "" : " ") + Properties.Resources.Action_Modifier_Shift;
                                }

                                // The " + " separator is added only when some modifier was found,
                                // so a bare key shows just its name.
                                modifier_title += (modifier_title == "" ? "" : " + ");

                                // The lookup key is the key code with 0x0700 in its upper byte;
                                // for example, key_code 0x04 is looked up as 0x0704. A key that is
                                // not found gives an empty title.
                                if (!HIDConsumerDevice.Instance.HidCode.ContainsKey((0x0700 | _macro.key_code)))
                                {
                                    return "";
                                }

                                var scan_code = HIDConsumerDevice.Instance.HidCode[(0x0700 | _macro.key_code)];
                                title = modifier_title + scan_code.GetLocalizedKeyName();

                                // A key_code of 0 gives an empty title even when 0x0700 itself is
                                // found.
                                return _macro.key_code == 0 ? "" : title;
                            }
                        case REMAPPING_OPCODES.MAPPED_TO_CONSUMER_KEY:
                            lock (HIDConsumerDevice.Instance)
                            {
                                lock (HIDConsumerDevice.Instance)
                                {
                                    // Consumer keys are looked up with the raw code, without the
                                    // 0x0700 prefix; a missing code gives the Unknown text.
                                    if (!HIDConsumerDevice.Instance.HidCode.ContainsKey(_macro.consumer_key))
                                    {
                                        return Properties.Resources.Action_Consumer_Key_Unknown;
                                    }

                                    return HIDConsumerDevice.Instance.HidCode[_macro.consumer_key].GetLocalizedKeyName();
                                }
                            }
                    }
                case BUTTON_BEHAVIOR.FUNCTION_EXECUTION:
                    // Each function opcode maps to a fixed string, except
                    // ENABLED_PROFILE_SPECIFIC_NUMBER, which formats enabled_profile into its
                    // text.
                    switch (_macro.function_opcode)
                    {
                        default:
                            return Properties.Resources.Action_Invalid;
                        case FUNCTION_OPCODES.TILT_LEFT:
                            return Properties.Resources.Action_Tilt_Left;
                        case FUNCTION_OPCODES.TILT_RIGHT:
                            return Properties.Resources.Action_Tilt_Right;
                        case FUNCTION_OPCODES.HOST_BUTTON:
                            return Properties.Resources.Action_Host_Button;
                        case FUNCTION_OPCODES.DPI_SHIFT:
                            return Properties.Resources.Action_DPI_Shift;
                        case FUNCTION_OPCODES.G_SHIFT:
                            return Properties.Resources.Action_G_Shift;
                        case FUNCTION_OPCODES.DEFAULT_DPI:
                            return Properties.Resources.Action_Default_DPI;
                        case FUNCTION_OPCODES.CYCLE_PROFILES:
                            return Properties.Resources.Action_Cycle_Profiles;
                        case FUNCTION_OPCODES.CYCLE_DPIS:
                            return Properties.Resources.Action_Cycle_DPIs;
                        case FUNCTION_OPCODES.SELECT_NEXT_DPI:
                            return Properties.Resources.Action_Next_DPI;
                        case FUNCTION_OPCODES.SELECT_PREVIOUS_DPI:
                            return Properties.Resources.Action_Previous_DPI;
                        case FUNCTION_OPCODES.SELECT_NEXT_PROFILE:
                            return Properties.Resources.Action_Next_Profile;
                        case FUNCTION_OPCODES.SELECT_PREVIOUS_PROFILE:
                            return Properties.Resources.Action_Previous_Profile;
                        case FUNCTION_OPCODES.ENABLED_PROFILE_SPECIFIC_NUMBER:
                            return string.Format(Properties.Resources.Action_Enable_Profile, _macro.enabled_profile);
                        case FUNCTION_OPCODES.TOGGLE_PERFORMANCE_MODE:
                            return Properties.Resources.Action_Toggle_Performance_Mode;
                        case FUNCTION_OPCODES.SCROLL_UP:
                            return Properties.Resources.Action_Scroll_Up;
                        case FUNCTION_OPCODES.SCROLL_DOWN:
                            return Properties.Resources.Action_Scroll_Down;
                    }
            }
        }
    }
}
