/*
 * Defines the catalogue of button actions in a fixed order: five mouse clicks, six multimedia keys
 * and seven device functions, the last built from the default function opcode. An action value is
 * an index into this list, so reordering or inserting entries changes what stored values mean.
 * Items builds fresh HIDAction objects on every read and needs Application.Current with the brush
 * resources. GShiftItems is the same list without the DPI-shift and G-shift entries.
 */
using System.Collections.Generic;
using System.Linq;
using static logi.hidppio.Feature8100;
using System.Windows;
using System.Windows.Media;
using static OnboardMemoryManager.Models.HIDAction;

namespace OnboardMemoryManager.Models
{
    public class HIDActionsDefaults
    {
        private bool _enabled = true;
        /// <summary>
        /// Stores a flag and raises no change notification.
        /// </summary>
        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (value != _enabled)
                {
                    _enabled = value;
                }
            }
        }
        public static List<HIDAction> Items
        {
            get
            {
                // FindResource throws when the yellow or red brush key is missing.
                Application current = Application.Current;
                return new List<HIDAction>()
                {
                    // Mouse click
                    new HIDAction(REMAPPING_OPCODES.GENERIC_MOUSE_BUTTON, 1u),
                    new HIDAction(REMAPPING_OPCODES.GENERIC_MOUSE_BUTTON, 2u),
                    new HIDAction(REMAPPING_OPCODES.GENERIC_MOUSE_BUTTON, 4u),
                    new HIDAction(REMAPPING_OPCODES.GENERIC_MOUSE_BUTTON, 8u),
                    new HIDAction(REMAPPING_OPCODES.GENERIC_MOUSE_BUTTON, 16u),

                    // Multimedia
                    new HIDAction(CONSUMER_KEYS.PLAY_PAUSE),
                    new HIDAction(CONSUMER_KEYS.NEXT_TRACK),
                    new HIDAction(CONSUMER_KEYS.PREVIOUS_TRACK),
                    new HIDAction(CONSUMER_KEYS.MUTE),
                    new HIDAction(CONSUMER_KEYS.VOLUME_UP),
                    new HIDAction(CONSUMER_KEYS.VOLUME_DOWN),

                    // Onboard memory actions
                    new HIDAction(FUNCTION_OPCODES.DPI_SHIFT, 0, (Brush)current.FindResource("Color.YellowBrush")),
                    new HIDAction(FUNCTION_OPCODES.G_SHIFT, 0, (Brush)current.FindResource("Color.RedBrush")),
                    new HIDAction(FUNCTION_OPCODES.CYCLE_PROFILES),
                    new HIDAction(FUNCTION_OPCODES.CYCLE_DPIS),
                    new HIDAction(FUNCTION_OPCODES.TILT_LEFT),
                    new HIDAction(FUNCTION_OPCODES.TILT_RIGHT),
                    new HIDAction(default(FUNCTION_OPCODES)),
                };
            }
        }
        public static List<HIDAction> GShiftItems
        {
            get
            {
                // Entries are kept in catalogue order unless their function_opcode is DPI_SHIFT or
                // G_SHIFT.
                return Items.Where(item =>
                item.Macro.function_opcode != FUNCTION_OPCODES.DPI_SHIFT &&
                item.Macro.function_opcode != FUNCTION_OPCODES.G_SHIFT).ToList();
            }
        }
    }
}
