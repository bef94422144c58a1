// Stand-in for the device maker's HID++ library: the button group of an onboard profile.
using System.IO;

namespace logi.hidppio.onboard_profiles
{
    /// <summary>
    /// Three slots (0 = stage DPI, 1 = shift, 2 = profile DPI), each with an assignment type. A
    /// slot's macro is the profile's button-table entry of the same number, which
    /// <c>new Feature8100.OnboardMacro(group, slot)</c> reads. Read-only outside this library.
    /// </summary>
    public class ButtonGroup
    {
        internal const int SlotCount = 3;

        internal readonly ModePercentage[] types = new ModePercentage[SlotCount];
        internal readonly OnboardProfile profile;

        internal ButtonGroup(OnboardProfile profile)
        {
            this.profile = profile;
        }

        public ModePercentage GetAssignmentType(int slot)
        {
            return types[slot];
        }

        internal void Write(BinaryWriter w)
        {
            for (int i = 0; i < SlotCount; i++)
            {
                w.Write((byte)types[i]);
            }
        }

        internal void Read(BinaryReader r)
        {
            for (int i = 0; i < SlotCount; i++)
            {
                types[i] = (ModePercentage)r.ReadByte();
            }
        }

        public override string ToString()
        {
            return $"stage DPI {types[0]}; shift {types[1]}; profile DPI {types[2]}";
        }
    }
}
