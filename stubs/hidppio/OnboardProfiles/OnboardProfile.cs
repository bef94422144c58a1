// Stand-in for the device maker's HID++ library: the contents of one onboard profile.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace logi.hidppio.onboard_profiles
{
    /// <summary>
    /// One profile as read from a sector of onboard memory. Edits change this object only; the
    /// device changes when the profile is written with <see cref="Feature8100.WriteProfileData"/>.
    /// Setters copy what they are given, and getters hand out copies, except
    /// <see cref="GetDpiData"/>, which hands out the profile's own DPI table, and
    /// <see cref="GetButtonGroup"/>, which hands out the read-only button group.
    /// </summary>
    public class OnboardProfile : IDisposable
    {
        private string _name = "";
        private ReportRate _report_rate = ReportRate.REPORT_RATE_1000;
        private ReportRateExtended _report_rate_wired = ReportRateExtended.REPORT_RATE_USB_1MS;
        private ReportRateExtended _report_rate_wireless = ReportRateExtended.REPORT_RATE_USB_1MS;
        private readonly SortedDictionary<ProfileProperty, uint> _properties = new SortedDictionary<ProfileProperty, uint>();
        private OnboardProfileDpiData _dpi = new OnboardProfileDpiData();
        private uint _default_resolution;
        private readonly SortedDictionary<int, Feature8100.OnboardMacro> _buttons = new SortedDictionary<int, Feature8100.OnboardMacro>();
        private readonly SortedDictionary<int, Feature8100.OnboardMacro> _gshift = new SortedDictionary<int, Feature8100.OnboardMacro>();
        private readonly ButtonGroup _button_group;
        private readonly SortedSet<int> _components = new SortedSet<int>();
        // Effect id and parameter bytes per lighting component, in the form of 8070 (logo, side)
        // or 8071 (the others).
        private readonly SortedDictionary<ComponentId, byte[]> _lighting = new SortedDictionary<ComponentId, byte[]>();
        private byte _lighting_flags;
        private byte _bunny_hopping_timeout;
        private bool _dual_power_management;
        private byte _master_mix;
        private readonly SortedDictionary<ulong, byte[]> _analog = new SortedDictionary<ulong, byte[]>();

        private const int AnalogActuationPoint = 0;
        private const int AnalogRapidTriggerSensitivity = 1;
        private const int AnalogRapidTriggerEnable = 2;
        private const int AnalogHapticLevel = 3;

        internal OnboardProfile()
        {
            _button_group = new ButtonGroup(this);
        }

        public OnboardProfile Clone()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter w = new BinaryWriter(stream, Encoding.UTF8, true))
                {
                    Write(w);
                }
                stream.Position = 0;
                using (BinaryReader r = new BinaryReader(stream))
                {
                    return Read(r);
                }
            }
        }

        public void Dispose()
        {
            // The profile holds managed memory only.
        }

        public bool HasComponent(ComponentId id)
        {
            return HasComponent((int)id);
        }

        public bool HasComponent(int id)
        {
            return _components.Contains(id);
        }

        /// <summary>Adds or removes a component (for building simulated profiles).</summary>
        public void SetComponent(int id, bool present)
        {
            if (present)
            {
                _components.Add(id);
            }
            else
            {
                _components.Remove(id);
            }
        }

        public bool HasProperty(ProfileProperty property)
        {
            return _properties.ContainsKey(property);
        }

        public uint GetPropertyValue(ProfileProperty property)
        {
            return _properties[property];
        }

        public string GetProfileName()
        {
            return _name;
        }

        public void SetProfileName(string name)
        {
            _name = name ?? "";
        }

        public ReportRate GetReportRate()
        {
            return _report_rate;
        }

        public void SetReportRate(ReportRate rate)
        {
            _report_rate = rate;
        }

        public ReportRateExtended GetReportRateWired()
        {
            return _report_rate_wired;
        }

        public void SetReportRateWired(ReportRateExtended rate)
        {
            _report_rate_wired = rate;
        }

        public ReportRateExtended GetReportRateWireless()
        {
            return _report_rate_wireless;
        }

        public void SetReportRateWireless(ReportRateExtended rate)
        {
            _report_rate_wireless = rate;
        }

        /// <summary>The profile's own DPI table: edits to it are edits to the profile.</summary>
        public OnboardProfileDpiData GetDpiData()
        {
            return _dpi;
        }

        /// <summary>The legacy slot view over the same DPI table.</summary>
        public OnboardProfileDpiSlot GetDpiInfo()
        {
            return new OnboardProfileDpiSlot(_dpi);
        }

        public uint GetDpiDefaultResolution()
        {
            return _default_resolution;
        }

        /// <summary>Sets the profile's default DPI value.</summary>
        public void SetDpiInfo(uint dpi)
        {
            _default_resolution = dpi;
        }

        public ButtonGroup GetButtonGroup()
        {
            return _button_group;
        }

        /// <summary>Sets a button-group slot's type and its button-table entry (for building simulated profiles).</summary>
        public void SetButtonGroupSlot(int slot, ModePercentage type, Feature8100.OnboardMacro macro)
        {
            _button_group.types[slot] = type;
            SetButtonFunctions(slot, macro);
        }

        /// <summary>The button's macro; a button never written reads as no action.</summary>
        public Feature8100.OnboardMacro GetButtonFunctions(int index)
        {
            return _buttons.TryGetValue(index, out Feature8100.OnboardMacro macro) ? macro.Clone() : new Feature8100.OnboardMacro();
        }

        public void SetButtonFunctions(int index, Feature8100.OnboardMacro macro)
        {
            _buttons[index] = macro.Clone();
        }

        /// <summary>The button's shift-layer macro; one never written reads as no action.</summary>
        public Feature8100.OnboardMacro GetGShiftFunction(int index)
        {
            return _gshift.TryGetValue(index, out Feature8100.OnboardMacro macro) ? macro.Clone() : new Feature8100.OnboardMacro();
        }

        public void SetGShiftFunction(int index, Feature8100.OnboardMacro macro)
        {
            _gshift[index] = macro.Clone();
        }

        public Feature8070.EffectData GetLogoLighting()
        {
            return Get8070(ComponentId.logo);
        }

        public void SetLogoLighting(Feature8070.EffectData data)
        {
            Set(ComponentId.logo, (byte)data.effect_id, data.parameters);
        }

        public Feature8070.EffectData GetSideLighting()
        {
            return Get8070(ComponentId.side);
        }

        public void SetSideLighting(Feature8070.EffectData data)
        {
            Set(ComponentId.side, (byte)data.effect_id, data.parameters);
        }

        public Feature8071.EffectData GetLogoPowerSaveLighting()
        {
            return Get8071(ComponentId.logo_power_save);
        }

        public void SetLogoPowerSaveLighting(Feature8071.EffectData data)
        {
            Set(ComponentId.logo_power_save, (byte)data.effect_id, data.parameters);
        }

        public Feature8071.EffectData GetSidePowerSaveLighting()
        {
            return Get8071(ComponentId.side_power_save);
        }

        public void SetSidePowerSaveLighting(Feature8071.EffectData data)
        {
            Set(ComponentId.side_power_save, (byte)data.effect_id, data.parameters);
        }

        public Feature8071.EffectData GetCluster0Active()
        {
            return Get8071(ComponentId.cluster_0_active);
        }

        public void SetCluster0Active(Feature8071.EffectData data)
        {
            Set(ComponentId.cluster_0_active, (byte)data.effect_id, data.parameters);
        }

        public Feature8071.EffectData GetCluster1Active()
        {
            return Get8071(ComponentId.cluster_1_active);
        }

        public void SetCluster1Active(Feature8071.EffectData data)
        {
            Set(ComponentId.cluster_1_active, (byte)data.effect_id, data.parameters);
        }

        public Feature8071.EffectData GetCluster0Passive()
        {
            return Get8071(ComponentId.cluster_0_passive);
        }

        public void SetCluster0Passive(Feature8071.EffectData data)
        {
            Set(ComponentId.cluster_0_passive, (byte)data.effect_id, data.parameters);
        }

        public Feature8071.EffectData GetCluster1Passive()
        {
            return Get8071(ComponentId.cluster_1_passive);
        }

        public void SetCluster1Passive(Feature8071.EffectData data)
        {
            Set(ComponentId.cluster_1_passive, (byte)data.effect_id, data.parameters);
        }

        public void SetLightingFlags(byte flags)
        {
            _lighting_flags = flags;
        }

        /// <summary>The jump-timing timeout in units of 10 ms; 0 and 0xFF mean off.</summary>
        public byte GetBunnyHoppingTimeout()
        {
            return _bunny_hopping_timeout;
        }

        public void SetBunnyHoppingTimeout(byte timeout)
        {
            _bunny_hopping_timeout = timeout;
        }

        public void SetDualPowerManagement(bool enabled)
        {
            _dual_power_management = enabled;
        }

        public byte GetMasterMix()
        {
            return _master_mix;
        }

        public void SetMasterMix(byte value)
        {
            _master_mix = value;
        }

        public byte GetActuationPoint(ulong analogIndex)
        {
            return GetAnalog(analogIndex)[AnalogActuationPoint];
        }

        public void SetActuationPoint(byte value, ulong analogIndex)
        {
            SetAnalog(analogIndex, AnalogActuationPoint, value);
        }

        public byte GetRapidTriggerSensitivity(ulong analogIndex)
        {
            return GetAnalog(analogIndex)[AnalogRapidTriggerSensitivity];
        }

        public void SetRapidTriggerSensitivity(byte value, ulong analogIndex)
        {
            SetAnalog(analogIndex, AnalogRapidTriggerSensitivity, value);
        }

        public bool GetRapidTriggerEnable(ulong analogIndex)
        {
            return GetAnalog(analogIndex)[AnalogRapidTriggerEnable] != 0;
        }

        public void SetRapidTriggerEnable(bool value, ulong analogIndex)
        {
            SetAnalog(analogIndex, AnalogRapidTriggerEnable, (byte)(value ? 1 : 0));
        }

        public byte GetHapticLevel(ulong analogIndex)
        {
            return GetAnalog(analogIndex)[AnalogHapticLevel];
        }

        public void SetHapticLevel(byte value, ulong analogIndex)
        {
            SetAnalog(analogIndex, AnalogHapticLevel, value);
        }

        private byte[] GetAnalog(ulong analogIndex)
        {
            return _analog.TryGetValue(analogIndex, out byte[] values) ? values : new byte[4];
        }

        private void SetAnalog(ulong analogIndex, int field, byte value)
        {
            if (!_analog.TryGetValue(analogIndex, out byte[] values))
            {
                values = new byte[4];
                _analog[analogIndex] = values;
            }
            values[field] = value;
        }

        private void Set(ComponentId id, byte effectId, byte[] parameters)
        {
            byte[] stored = new byte[1 + parameters.Length];
            stored[0] = effectId;
            Array.Copy(parameters, 0, stored, 1, parameters.Length);
            _lighting[id] = stored;
        }

        private byte[] GetStored(ComponentId id, out byte effectId)
        {
            if (!_lighting.TryGetValue(id, out byte[] stored))
            {
                effectId = 0;
                return new byte[EffectBytes.Length];
            }
            effectId = stored[0];
            return stored.Skip(1).ToArray();
        }

        private Feature8070.EffectData Get8070(ComponentId id)
        {
            byte[] parameters = GetStored(id, out byte effectId);
            return new Feature8070.EffectData { effect_id = (Feature8070.EFFECT_ID)effectId, parameters = parameters };
        }

        private Feature8071.EffectData Get8071(ComponentId id)
        {
            byte[] parameters = GetStored(id, out byte effectId);
            return new Feature8071.EffectData { effect_id = (Feature8071.EFFECT_ID)effectId, parameters = parameters };
        }

        internal void Write(BinaryWriter w)
        {
            w.Write(_name);
            w.Write((int)_report_rate);
            w.Write((int)_report_rate_wired);
            w.Write((int)_report_rate_wireless);
            w.Write(_properties.Count);
            foreach (KeyValuePair<ProfileProperty, uint> p in _properties)
            {
                w.Write((int)p.Key);
                w.Write(p.Value);
            }
            _dpi.Write(w);
            w.Write(_default_resolution);
            WriteMacros(w, _buttons);
            WriteMacros(w, _gshift);
            _button_group.Write(w);
            w.Write(_components.Count);
            foreach (int id in _components)
            {
                w.Write(id);
            }
            w.Write(_lighting.Count);
            foreach (KeyValuePair<ComponentId, byte[]> l in _lighting)
            {
                w.Write((int)l.Key);
                w.Write(l.Value.Length);
                w.Write(l.Value);
            }
            w.Write(_lighting_flags);
            w.Write(_bunny_hopping_timeout);
            w.Write(_dual_power_management);
            w.Write(_master_mix);
            w.Write(_analog.Count);
            foreach (KeyValuePair<ulong, byte[]> a in _analog)
            {
                w.Write(a.Key);
                w.Write(a.Value);
            }
        }

        internal static OnboardProfile Read(BinaryReader r)
        {
            OnboardProfile p = new OnboardProfile();
            p._name = r.ReadString();
            p._report_rate = (ReportRate)r.ReadInt32();
            p._report_rate_wired = (ReportRateExtended)r.ReadInt32();
            p._report_rate_wireless = (ReportRateExtended)r.ReadInt32();
            for (int i = r.ReadInt32(); i > 0; i--)
            {
                ProfileProperty key = (ProfileProperty)r.ReadInt32();
                p._properties[key] = r.ReadUInt32();
            }
            p._dpi = OnboardProfileDpiData.Read(r);
            p._default_resolution = r.ReadUInt32();
            ReadMacros(r, p._buttons);
            ReadMacros(r, p._gshift);
            p._button_group.Read(r);
            for (int i = r.ReadInt32(); i > 0; i--)
            {
                p._components.Add(r.ReadInt32());
            }
            for (int i = r.ReadInt32(); i > 0; i--)
            {
                ComponentId key = (ComponentId)r.ReadInt32();
                p._lighting[key] = r.ReadBytes(r.ReadInt32());
            }
            p._lighting_flags = r.ReadByte();
            p._bunny_hopping_timeout = r.ReadByte();
            p._dual_power_management = r.ReadBoolean();
            p._master_mix = r.ReadByte();
            for (int i = r.ReadInt32(); i > 0; i--)
            {
                ulong key = r.ReadUInt64();
                p._analog[key] = r.ReadBytes(4);
            }
            return p;
        }

        private static void WriteMacros(BinaryWriter w, SortedDictionary<int, Feature8100.OnboardMacro> table)
        {
            w.Write(table.Count);
            foreach (KeyValuePair<int, Feature8100.OnboardMacro> m in table)
            {
                w.Write(m.Key);
                m.Value.Write(w);
            }
        }

        private static void ReadMacros(BinaryReader r, SortedDictionary<int, Feature8100.OnboardMacro> table)
        {
            for (int i = r.ReadInt32(); i > 0; i--)
            {
                int key = r.ReadInt32();
                table[key] = Feature8100.OnboardMacro.Read(r);
            }
        }

        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            s.AppendLine($"OnboardProfile \"{_name}\"");
            s.AppendLine($"  report rate {_report_rate}, wired {_report_rate_wired}, wireless {_report_rate_wireless}");
            s.AppendLine($"  properties {string.Join(", ", _properties.Select(p => $"{p.Key}={p.Value}"))}");
            s.AppendLine($"  dpi {_dpi}, default resolution {_default_resolution}");
            s.AppendLine($"  button group {_button_group}");
            foreach (KeyValuePair<int, Feature8100.OnboardMacro> m in _buttons)
            {
                s.AppendLine($"  button {m.Key}: {m.Value}");
            }
            foreach (KeyValuePair<int, Feature8100.OnboardMacro> m in _gshift)
            {
                s.AppendLine($"  g-shift {m.Key}: {m.Value}");
            }
            s.AppendLine($"  components {string.Join(", ", _components.Select(c => Enum.IsDefined(typeof(ComponentId), c) ? ((ComponentId)c).ToString() : $"0x{c:X4}"))}");
            foreach (KeyValuePair<ComponentId, byte[]> l in _lighting)
            {
                s.AppendLine($"  lighting {l.Key}: effect {l.Value[0]}, parameters {BitConverter.ToString(l.Value, 1)}");
            }
            s.AppendLine($"  lighting flags {_lighting_flags}, jump timing {_bunny_hopping_timeout}, dual power {_dual_power_management}, master mix {_master_mix}");
            foreach (KeyValuePair<ulong, byte[]> a in _analog)
            {
                s.AppendLine($"  analog {a.Key}: actuation {a.Value[0]}, rapid trigger {a.Value[1]} ({(a.Value[2] != 0 ? "on" : "off")}), haptic {a.Value[3]}");
            }
            return s.ToString();
        }
    }
}
