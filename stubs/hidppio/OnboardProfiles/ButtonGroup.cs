// Stand-in for the device maker's HID++ library: the button group of an onboard profile.
using System.IO;

namespace logi.hidppio.onboard_profiles
{
    /// <summary>
    /// Three slots (0 = stage DPI, 1 = shift, 2 = profile DPI), each with an assignment type and
    /// the macro it runs. <c>new Feature8100.OnboardMacro(group, slot)</c> reads a slot's macro.
    /// Read-only outside this library.
    /// </summary>
    public class ButtonGroup
    {
        internal const int SlotCount = 3;

        internal readonly ModePercentage[] types = new ModePercentage[SlotCount];
        internal readonly Feature8100.OnboardMacro[] macros = new Feature8100.OnboardMacro[SlotCount];

        internal ButtonGroup()
        {
            for (int i = 0; i < SlotCount; i++)
            {
                macros[i] = new Feature8100.OnboardMacro();
            }
        }

        public ModePercentage GetAssignmentType(int slot)
        {
            return types[slot];
        }

        internal void Set(int slot, ModePercentage type, Feature8100.OnboardMacro macro)
        {
            types[slot] = type;
            macros[slot] = macro.Clone();
        }

        internal void Write(BinaryWriter w)
        {
            for (int i = 0; i < SlotCount; i++)
            {
                w.Write((byte)types[i]);
                macros[i].Write(w);
            }
        }

        internal static ButtonGroup Read(BinaryReader r)
        {
            ButtonGroup group = new ButtonGroup();
            for (int i = 0; i < SlotCount; i++)
            {
                group.types[i] = (ModePercentage)r.ReadByte();
                group.macros[i] = Feature8100.OnboardMacro.Read(r);
            }
            return group;
        }

        public override string ToString()
        {
            return $"stage DPI {types[0]} {macros[0]}; shift {types[1]} {macros[1]}; profile DPI {types[2]} {macros[2]}";
        }
    }
}
