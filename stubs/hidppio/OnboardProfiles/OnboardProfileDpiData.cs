// Stand-in for the device maker's HID++ library: the DPI table of an onboard profile.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace logi.hidppio.onboard_profiles
{
    /// <summary>
    /// The 5-slot DPI table of a profile. The profile hands out this object itself, so edits to it
    /// change the profile (and the device once the profile is written).
    /// </summary>
    public class OnboardProfileDpiData
    {
        public int default_dpi_index;
        /// <summary>0 = list, 3 or 4 = evenly spaced steps, other = offsets from the minimum.</summary>
        public byte dpi_list_type;
        public bool is_linked;
        public List<uint> dpi_list = new List<uint>();
        public int resolution_min;
        public int resolution_step;
        /// <summary>X resolution per slot; 0 and 0xFFFF mean unset.</summary>
        public List<uint> resolution = new List<uint>();
        public List<uint> resolution_y = new List<uint>();
        /// <summary>Lift-off distance per slot; 0xFF means none.</summary>
        public List<byte> lod = new List<byte>();

        internal void Write(BinaryWriter w)
        {
            w.Write(default_dpi_index);
            w.Write(dpi_list_type);
            w.Write(is_linked);
            w.Write(resolution_min);
            w.Write(resolution_step);
            WriteList(w, dpi_list);
            WriteList(w, resolution);
            WriteList(w, resolution_y);
            w.Write(lod.Count);
            w.Write(lod.ToArray());
        }

        internal static OnboardProfileDpiData Read(BinaryReader r)
        {
            OnboardProfileDpiData d = new OnboardProfileDpiData();
            d.default_dpi_index = r.ReadInt32();
            d.dpi_list_type = r.ReadByte();
            d.is_linked = r.ReadBoolean();
            d.resolution_min = r.ReadInt32();
            d.resolution_step = r.ReadInt32();
            d.dpi_list = ReadList(r);
            d.resolution = ReadList(r);
            d.resolution_y = ReadList(r);
            d.lod = r.ReadBytes(r.ReadInt32()).ToList();
            return d;
        }

        private static void WriteList(BinaryWriter w, List<uint> list)
        {
            w.Write(list.Count);
            foreach (uint v in list)
            {
                w.Write(v);
            }
        }

        private static List<uint> ReadList(BinaryReader r)
        {
            int count = r.ReadInt32();
            List<uint> list = new List<uint>(count);
            for (int i = 0; i < count; i++)
            {
                list.Add(r.ReadUInt32());
            }
            return list;
        }

        public override string ToString()
        {
            return $"type {dpi_list_type}, list [{string.Join(", ", dpi_list)}], min {resolution_min}, step {resolution_step}, " +
                $"x [{string.Join(", ", resolution)}], y [{string.Join(", ", resolution_y)}], lod [{string.Join(", ", lod)}], " +
                $"default slot {default_dpi_index}, linked {is_linked}";
        }
    }

    /// <summary>
    /// The legacy slot view of a profile's DPI table, for sensors without separate X/Y. It reads
    /// and writes the same table as <see cref="OnboardProfileDpiData"/>.
    /// </summary>
    public class OnboardProfileDpiSlot
    {
        private readonly OnboardProfileDpiData _data;

        internal OnboardProfileDpiSlot(OnboardProfileDpiData data)
        {
            _data = data;
        }

        public int default_dpi_slot
        {
            get => _data.default_dpi_index;
            set => _data.default_dpi_index = value;
        }

        /// <summary>
        /// The slot's DPI, 0 when the slot is empty or unset. The table holds one resolution per slot
        /// whether or not the caller's sensor has the legacy DPI feature only, so the flag does not
        /// change the answer here.
        /// </summary>
        public uint GetDPIForSlot(int slot, bool legacy)
        {
            if (slot < 0 || slot >= _data.resolution.Count)
            {
                return 0;
            }
            uint value = _data.resolution[slot];
            return value == 0xFFFF ? 0 : value;
        }
    }
}
