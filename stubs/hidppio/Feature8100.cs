// Stand-in for the device maker's HID++ library: simulated feature 0x8100, onboard profile memory.
using logi.hidppio.errors;
using logi.hidppio.onboard_profiles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace logi.hidppio
{
    /// <summary>
    /// Onboard memory held as sectors of bytes, each ending in a CRC-16. Sector 0 is the profile
    /// directory, sectors 1 to sector_count - 1 hold user profiles, and the read-only built-in
    /// profiles are at 0x100 + n (n = 1..profile_count_oob). A profile sector starts with a format
    /// marker; a sector never written is blank and reads as null.
    /// </summary>
    public class Feature8100 : HIDDeviceFeature
    {
        public enum ONBOARD_MODE
        {
            HOST = 1,
            ONBOARD = 2,
        }

        /// <summary>FUNCTION_EXECUTION is 0, so a new macro is the no-action function.</summary>
        public enum BUTTON_BEHAVIOR
        {
            FUNCTION_EXECUTION = 0,
            REMAPPING = 1,
            EXECUTE_MACRO = 2,
            STOP_MACRO = 3,
            STOP_ALL_MACROS = 4,
            DISABLED = 5,
        }

        public enum REMAPPING_OPCODES
        {
            GENERIC_MOUSE_BUTTON = 1,
            MAPPED_TO_STANDARD_KEY = 2,
            MAPPED_TO_CONSUMER_KEY = 3,
        }

        public enum FUNCTION_OPCODES
        {
            NO_ACTION = 0,
            TILT_LEFT = 1,
            TILT_RIGHT = 2,
            HOST_BUTTON = 3,
            DPI_SHIFT = 4,
            G_SHIFT = 5,
            DEFAULT_DPI = 6,
            CYCLE_PROFILES = 7,
            CYCLE_DPIS = 8,
            SELECT_NEXT_DPI = 9,
            SELECT_PREVIOUS_DPI = 10,
            SELECT_NEXT_PROFILE = 11,
            SELECT_PREVIOUS_PROFILE = 12,
            ENABLED_PROFILE_SPECIFIC_NUMBER = 13,
            TOGGLE_PERFORMANCE_MODE = 14,
            SCROLL_UP = 15,
            SCROLL_DOWN = 16,
        }

        /// <summary>What a button does. Two macros are equal when all their fields are.</summary>
        public class OnboardMacro
        {
            public BUTTON_BEHAVIOR button_behavior;
            public REMAPPING_OPCODES remapping_opcode;
            public FUNCTION_OPCODES function_opcode;
            public int mouse_button;
            public int key_code;
            public int modifier;
            public int consumer_key;
            public int enabled_profile;
            public int function_page;

            public OnboardMacro()
            {
            }

            /// <summary>
            /// The macro of a button-group slot (0 = stage DPI, 1 = shift, 2 = profile DPI): the
            /// button-table entry of the same number.
            /// </summary>
            public OnboardMacro(ButtonGroup group, int slot)
            {
                CopyFrom(group.profile.GetButtonFunctions(slot));
            }

            internal OnboardMacro Clone()
            {
                OnboardMacro copy = new OnboardMacro();
                copy.CopyFrom(this);
                return copy;
            }

            private void CopyFrom(OnboardMacro other)
            {
                button_behavior = other.button_behavior;
                remapping_opcode = other.remapping_opcode;
                function_opcode = other.function_opcode;
                mouse_button = other.mouse_button;
                key_code = other.key_code;
                modifier = other.modifier;
                consumer_key = other.consumer_key;
                enabled_profile = other.enabled_profile;
                function_page = other.function_page;
            }

            internal void Write(BinaryWriter w)
            {
                w.Write((byte)button_behavior);
                w.Write((byte)remapping_opcode);
                w.Write((byte)function_opcode);
                w.Write(mouse_button);
                w.Write(key_code);
                w.Write(modifier);
                w.Write(consumer_key);
                w.Write(enabled_profile);
                w.Write(function_page);
            }

            internal static OnboardMacro Read(BinaryReader r)
            {
                return new OnboardMacro
                {
                    button_behavior = (BUTTON_BEHAVIOR)r.ReadByte(),
                    remapping_opcode = (REMAPPING_OPCODES)r.ReadByte(),
                    function_opcode = (FUNCTION_OPCODES)r.ReadByte(),
                    mouse_button = r.ReadInt32(),
                    key_code = r.ReadInt32(),
                    modifier = r.ReadInt32(),
                    consumer_key = r.ReadInt32(),
                    enabled_profile = r.ReadInt32(),
                    function_page = r.ReadInt32(),
                };
            }

            public static bool operator ==(OnboardMacro a, OnboardMacro b)
            {
                if (ReferenceEquals(a, b))
                {
                    return true;
                }
                if (a is null || b is null)
                {
                    return false;
                }
                return a.button_behavior == b.button_behavior
                    && a.remapping_opcode == b.remapping_opcode
                    && a.function_opcode == b.function_opcode
                    && a.mouse_button == b.mouse_button
                    && a.key_code == b.key_code
                    && a.modifier == b.modifier
                    && a.consumer_key == b.consumer_key
                    && a.enabled_profile == b.enabled_profile
                    && a.function_page == b.function_page;
            }

            public static bool operator !=(OnboardMacro a, OnboardMacro b)
            {
                return !(a == b);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hash = (int)button_behavior;
                    hash = hash * 31 + (int)remapping_opcode;
                    hash = hash * 31 + (int)function_opcode;
                    hash = hash * 31 + mouse_button;
                    hash = hash * 31 + key_code;
                    hash = hash * 31 + modifier;
                    hash = hash * 31 + consumer_key;
                    hash = hash * 31 + enabled_profile;
                    hash = hash * 31 + function_page;
                    return hash;
                }
            }

            public override string ToString()
            {
                switch (button_behavior)
                {
                    case BUTTON_BEHAVIOR.REMAPPING:
                        return $"{button_behavior} {remapping_opcode} button 0x{mouse_button:X2} key 0x{key_code:X2} modifier 0x{modifier:X2} consumer 0x{consumer_key:X4}";
                    case BUTTON_BEHAVIOR.FUNCTION_EXECUTION:
                        return $"{button_behavior} {function_opcode} profile {enabled_profile} page 0x{function_page:X2}";
                    default:
                        return button_behavior.ToString();
                }
            }
        }

        public class OnboardProfilesInfo
        {
            /// <summary>The number of directory slots.</summary>
            public int profile_count;
            /// <summary>The number of built-in profiles, read at 0x100 + n.</summary>
            public int profile_count_oob;
            /// <summary>Sector 0 is the directory; user profiles lie in 1..sector_count - 1.</summary>
            public int sector_count;
        }

        /// <summary>One directory slot. Two entries are equal when sector and enabled are.</summary>
        public class OnboardProfileDirectoryEntry
        {
            public int sector;
            public bool enabled;

            public OnboardProfileDirectoryEntry Clone()
            {
                return new OnboardProfileDirectoryEntry { sector = sector, enabled = enabled };
            }

            public static bool operator ==(OnboardProfileDirectoryEntry a, OnboardProfileDirectoryEntry b)
            {
                if (ReferenceEquals(a, b))
                {
                    return true;
                }
                if (a is null || b is null)
                {
                    return false;
                }
                return a.sector == b.sector && a.enabled == b.enabled;
            }

            public static bool operator !=(OnboardProfileDirectoryEntry a, OnboardProfileDirectoryEntry b)
            {
                return !(a == b);
            }
        }

        /// <summary>The directory read from sector 0: its entries in order.</summary>
        public class OnboardProfileDirectory
        {
            public List<OnboardProfileDirectoryEntry> values = new List<OnboardProfileDirectoryEntry>();
        }

        /// <summary>Equal macros give equal hashes.</summary>
        public static int HashMacro(OnboardMacro macro)
        {
            return macro.GetHashCode();
        }

        /// <summary>The format marker at the start of every profile sector this device understands.</summary>
        private const byte ProfileFormat = 0x0A;
        private const byte DirectoryFormat = 0xD0;
        private const int BuiltInBase = 0x100;

        private readonly Dictionary<int, byte[]> _sectors = new Dictionary<int, byte[]>();
        private readonly byte[] _default_profile;
        private readonly int _profile_count;
        private readonly int _profile_count_oob;
        private readonly int _sector_count;
        private ONBOARD_MODE _mode = ONBOARD_MODE.ONBOARD;
        private int _active_sector;
        private int _active_resolution;

        /// <summary>
        /// The default simulated memory: 5 directory slots, sectors 1..15, 3 user profiles in
        /// sectors 1-3 (enabled, in that order), 1 built-in profile at 0x101, onboard mode with
        /// sector 1 active. Its profiles hold the given lighting zones.
        /// </summary>
        public Feature8100(params ComponentId[] lightingZones) : this(5, 16, 1, 3, lightingZones)
        {
        }

        /// <summary>
        /// A memory of the given layout with user profiles written to sectors 1..userProfiles and
        /// listed, enabled, in the directory; other user sectors are blank. With userProfiles 0 the
        /// directory is blank too. Sector 1 is active when it holds a profile.
        /// </summary>
        public Feature8100(int profileCount, int sectorCount, int builtInCount, int userProfiles, ComponentId[] lightingZones) : base(0x8100)
        {
            _profile_count = profileCount;
            _sector_count = sectorCount;
            _profile_count_oob = builtInCount;

            _default_profile = Encode(BuildProfile(0, "PROFILE_NAME_DEFAULT", lightingZones));
            for (int n = 1; n <= builtInCount; n++)
            {
                _sectors[BuiltInBase + n] = Encode(BuildProfile(n - 1, "PROFILE_NAME_DEFAULT", lightingZones));
            }

            if (userProfiles > 0)
            {
                List<OnboardProfileDirectoryEntry> directory = new List<OnboardProfileDirectoryEntry>();
                for (int sector = 1; sector <= userProfiles; sector++)
                {
                    _sectors[sector] = Encode(BuildProfile(sector - 1, $"Profile {sector}", lightingZones));
                    directory.Add(new OnboardProfileDirectoryEntry { sector = sector, enabled = true });
                }
                _sectors[0] = EncodeDirectory(directory);
                _active_sector = 1;
                _active_resolution = DecodeProfile(1).GetDpiData().default_dpi_index;
            }
        }

        public bool HostModeOverrideEnabled { get; } = true;

        /// <summary>Profiles carry the extended button-assignment components.</summary>
        public bool ExtendedAssignments { get; } = true;

        public Task<OnboardProfilesInfo> GetOnboardProfilesInfo()
        {
            return Task.FromResult(new OnboardProfilesInfo
            {
                profile_count = _profile_count,
                profile_count_oob = _profile_count_oob,
                sector_count = _sector_count,
            });
        }

        public Task<OnboardProfileDirectory> ReadProfileDirectory()
        {
            lock (Sync)
            {
                OnboardProfileDirectory directory = new OnboardProfileDirectory();
                using (BinaryReader r = Open(0, DirectoryFormat))
                {
                    if (r != null)
                    {
                        for (int i = r.ReadByte(); i > 0; i--)
                        {
                            int sector = r.ReadUInt16();
                            directory.values.Add(new OnboardProfileDirectoryEntry { sector = sector, enabled = r.ReadBoolean() });
                        }
                    }
                }
                return Task.FromResult(directory);
            }
        }

        public Task WriteProfileDirectory(List<OnboardProfileDirectoryEntry> entries)
        {
            lock (Sync)
            {
                CheckWrite(0);
                _sectors[0] = EncodeDirectory(entries);
                return Task.CompletedTask;
            }
        }

        /// <summary>A new profile parsed from the sector, or null when the sector is blank.</summary>
        public OnboardProfile GetProfile(int sector)
        {
            lock (Sync)
            {
                if (!IsUserSector(sector) && !IsBuiltInSector(sector))
                {
                    throw new ResponseError($"Invalid sector 0x{sector:X4}", 0x02, $"GetProfile(0x{sector:X4})");
                }
                return DecodeProfile(sector);
            }
        }

        public OnboardProfile GetDefaultProfile()
        {
            lock (Sync)
            {
                return Decode(_default_profile, -1);
            }
        }

        public Task WriteProfileData(int sector, OnboardProfile profile)
        {
            lock (Sync)
            {
                CheckWrite(sector);
                _sectors[sector] = Encode(profile);
                return Task.CompletedTask;
            }
        }

        public Task<ONBOARD_MODE> GetOnboardMode()
        {
            lock (Sync)
            {
                return Task.FromResult(_mode);
            }
        }

        public Task SetOnboardMode(ONBOARD_MODE mode)
        {
            lock (Sync)
            {
                _mode = mode;
                return Task.CompletedTask;
            }
        }

        /// <summary>The active profile's sector; 0 means none.</summary>
        public Task<int> GetActiveProfile()
        {
            lock (Sync)
            {
                return Task.FromResult(_active_sector);
            }
        }

        /// <summary>Activates a profile; its default DPI slot becomes the active one.</summary>
        public Task SetActiveProfile(int sector)
        {
            lock (Sync)
            {
                if (!IsUserSector(sector) && !IsBuiltInSector(sector))
                {
                    throw new ResponseError($"Invalid sector 0x{sector:X4}", 0x02, $"SetActiveProfile(0x{sector:X4})");
                }
                _active_sector = sector;
                OnboardProfile profile = DecodeProfile(sector);
                _active_resolution = profile == null ? 0 : profile.GetDpiData().default_dpi_index;
                return Task.CompletedTask;
            }
        }

        /// <summary>The 0-based DPI slot of the active profile.</summary>
        public Task<int> GetActiveProfileResolution()
        {
            lock (Sync)
            {
                return Task.FromResult(_active_resolution);
            }
        }

        public Task SetActiveProfileResolution(int index)
        {
            lock (Sync)
            {
                _active_resolution = index;
                return Task.CompletedTask;
            }
        }

        public Task<bool> IsHostModeOverrideEnabled()
        {
            return Task.FromResult(HostModeOverrideEnabled);
        }

        private bool IsUserSector(int sector)
        {
            return sector > 0 && sector < _sector_count;
        }

        private bool IsBuiltInSector(int sector)
        {
            return sector > BuiltInBase && sector <= BuiltInBase + _profile_count_oob;
        }

        private void CheckWrite(int sector)
        {
            if (sector != 0 && !IsUserSector(sector))
            {
                throw new ResponseError($"Sector 0x{sector:X4} is not writable", 0x02, $"write sector 0x{sector:X4}");
            }
        }

        private OnboardProfile DecodeProfile(int sector)
        {
            return _sectors.TryGetValue(sector, out byte[] data) ? Decode(data, sector) : null;
        }

        private static OnboardProfile Decode(byte[] data, int sector)
        {
            using (BinaryReader r = Open(data, sector, ProfileFormat))
            {
                return OnboardProfile.Read(r);
            }
        }

        /// <summary>A reader past the sector's format marker, or null for a blank sector.</summary>
        private BinaryReader Open(int sector, byte format)
        {
            return _sectors.TryGetValue(sector, out byte[] data) ? Open(data, sector, format) : null;
        }

        private static BinaryReader Open(byte[] data, int sector, byte format)
        {
            int length = data.Length - 2;
            if (Crc16(data, length) != ((data[length] << 8) | data[length + 1]))
            {
                throw new Exception($"CRC Checksum Failed in sector 0x{sector:X4}");
            }
            if (data[0] != format)
            {
                throw new NotSupportedException($"Unsupported data format 0x{data[0]:X2} in sector 0x{sector:X4}");
            }
            return new BinaryReader(new MemoryStream(data, 1, length - 1), Encoding.UTF8);
        }

        private static byte[] Encode(OnboardProfile profile)
        {
            return Seal(ProfileFormat, w => profile.Write(w));
        }

        private static byte[] EncodeDirectory(List<OnboardProfileDirectoryEntry> entries)
        {
            return Seal(DirectoryFormat, w =>
            {
                w.Write((byte)entries.Count);
                foreach (OnboardProfileDirectoryEntry entry in entries)
                {
                    w.Write((ushort)entry.sector);
                    w.Write(entry.enabled);
                }
            });
        }

        /// <summary>The format marker, the payload and room for the CRC, sealed.</summary>
        private static byte[] Seal(byte format, Action<BinaryWriter> payload)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter w = new BinaryWriter(stream, Encoding.UTF8))
                {
                    w.Write(format);
                    payload(w);
                    w.Write((ushort)0);
                }
                byte[] data = stream.ToArray();
                Seal(data);
                return data;
            }
        }

        private static void Seal(byte[] data)
        {
            int length = data.Length - 2;
            ushort crc = Crc16(data, length);
            data[length] = (byte)(crc >> 8);
            data[length + 1] = (byte)crc;
        }

        /// <summary>CRC-16/CCITT (polynomial 0x1021, start 0xFFFF).</summary>
        private static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// The factory contents of a profile; variant picks its default DPI slot and its color.
        /// </summary>
        private static OnboardProfile BuildProfile(int variant, string name, ComponentId[] lightingZones)
        {
            Color[] colors = { Color.FromArgb(0, 180, 255), Color.FromArgb(255, 64, 0), Color.FromArgb(120, 255, 60) };
            Color color = colors[variant % colors.Length];
            Color dim = Color.FromArgb(color.R / 2, color.G / 2, color.B / 2);
            uint[] dpis = { 400, 800, 1600, 3200, 6400 };

            OnboardProfile profile = new OnboardProfile();
            profile.SetProfileName(name);
            profile.SetReportRate(ReportRate.REPORT_RATE_1000);
            profile.SetReportRateWired(ReportRateExtended.REPORT_RATE_USB_1MS);
            profile.SetReportRateWireless(ReportRateExtended.REPORT_RATE_USB_1MS);

            OnboardProfileDpiData dpi = profile.GetDpiData();
            dpi.dpi_list_type = 0;
            dpi.dpi_list.AddRange(dpis);
            dpi.resolution_min = 400;
            dpi.resolution_step = 400;
            dpi.resolution.AddRange(dpis);
            dpi.resolution_y.AddRange(dpis);
            dpi.lod.AddRange(new byte[] { 1, 1, 1, 1, 1 });
            dpi.is_linked = true;
            dpi.default_dpi_index = 1 + variant % 3;
            profile.SetDpiInfo(dpis[dpi.default_dpi_index]);

            // Buttons 0-2 are the button group's slots: 0 cycles DPI, 1 is DPI shift, 2 cycles
            // profiles. The nine extended buttons follow: 3-7 click, 8 and 9 tilt, 10 and 11 do
            // nothing. The shift layer clicks on 3-7 only.
            profile.SetComponent((int)ComponentId.button_group_0, true);
            profile.SetButtonGroupSlot(0, ModePercentage.MODE, new OnboardMacro { function_opcode = FUNCTION_OPCODES.CYCLE_DPIS });
            profile.SetButtonGroupSlot(1, ModePercentage.MODE, new OnboardMacro { function_opcode = FUNCTION_OPCODES.DPI_SHIFT });
            profile.SetButtonGroupSlot(2, ModePercentage.MODE, new OnboardMacro { function_opcode = FUNCTION_OPCODES.CYCLE_PROFILES });
            for (int block = (int)ComponentId.xml_extended_button_assignments_2_0; block <= (int)ComponentId.xml_extended_button_assignments_4_3; block += 0x0100)
            {
                for (int slot = 1; slot <= 3; slot++)
                {
                    profile.SetComponent(block + slot, true);
                }
            }
            for (int i = 0; i < 12; i++)
            {
                profile.SetGShiftFunction(i, new OnboardMacro());
            }
            int[] clicks = { 1, 2, 4, 8, 16 };
            for (int i = 0; i < clicks.Length; i++)
            {
                OnboardMacro click = new OnboardMacro { button_behavior = BUTTON_BEHAVIOR.REMAPPING, remapping_opcode = REMAPPING_OPCODES.GENERIC_MOUSE_BUTTON, mouse_button = clicks[i] };
                profile.SetButtonFunctions(3 + i, click);
                profile.SetGShiftFunction(3 + i, click);
            }
            profile.SetButtonFunctions(8, new OnboardMacro { function_opcode = FUNCTION_OPCODES.TILT_LEFT });
            profile.SetButtonFunctions(9, new OnboardMacro { function_opcode = FUNCTION_OPCODES.TILT_RIGHT });
            profile.SetButtonFunctions(10, new OnboardMacro());
            profile.SetButtonFunctions(11, new OnboardMacro());

            foreach (ComponentId zone in lightingZones)
            {
                profile.SetComponent((int)zone, true);
            }
            profile.SetLogoLighting(new Feature8070.EffectDataFixed { color = color });
            profile.SetSideLighting(new Feature8070.EffectDataFixed { color = color });
            profile.SetLogoPowerSaveLighting(new Feature8071.EffectDataFixed { color = dim });
            profile.SetSidePowerSaveLighting(new Feature8071.EffectDataFixed { color = dim });
            profile.SetCluster0Active(new Feature8071.EffectDataFixed { color = color });
            profile.SetCluster1Active(new Feature8071.EffectDataFixed { color = color });
            profile.SetCluster0Passive(new Feature8071.EffectDataFixed { color = dim });
            profile.SetCluster1Passive(new Feature8071.EffectDataFixed { color = dim });
            profile.SetLightingFlags(0);

            profile.SetBunnyHoppingTimeout(0);
            profile.SetDualPowerManagement(false);
            profile.SetMasterMix(50);
            for (ulong analog = 0; analog < 4; analog++)
            {
                profile.SetActuationPoint(15, analog);
                profile.SetRapidTriggerSensitivity(5, analog);
                profile.SetRapidTriggerEnable(false, analog);
                profile.SetHapticLevel(2, analog);
            }
            return profile;
        }
    }
}
