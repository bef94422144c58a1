// Stand-in for the device maker's HID++ library: simulated feature 0x8070, zone lighting.
using System.Drawing;
using System.Threading.Tasks;

namespace logi.hidppio
{
    public class Feature8070 : HIDDeviceFeature
    {
        public enum EFFECT_ID : byte
        {
            DISABLED = 0,
            FIXED = 1,
            CYCLING = 3,
            COLOR_WAVE = 4,
            PULSING_BREATHING_WAVEFORM = 10,
        }

        public class Info
        {
            public int zone_count;
        }

        /// <summary>An effect: its id and its raw parameter bytes, which the typed classes decode.</summary>
        public class EffectData
        {
            public EFFECT_ID effect_id;
            internal byte[] parameters = new byte[EffectBytes.Length];

            public EffectData()
            {
            }

            protected EffectData(EffectData other)
            {
                effect_id = other.effect_id;
                parameters = (byte[])other.parameters.Clone();
            }
        }

        public class EffectDataFixed : EffectData
        {
            public enum COLOR_ANIMATION : byte
            {
                OFF = 0,
            }

            public EffectDataFixed()
            {
                effect_id = EFFECT_ID.FIXED;
            }

            public EffectDataFixed(EffectData other) : base(other)
            {
                effect_id = EFFECT_ID.FIXED;
            }

            public Color color
            {
                get => EffectBytes.GetColor(parameters, 0);
                set => EffectBytes.SetColor(parameters, 0, value);
            }

            public COLOR_ANIMATION color_animation
            {
                set => parameters[3] = (byte)value;
            }
        }

        public class EffectDataPulsingBreathingWaveform : EffectData
        {
            public EffectDataPulsingBreathingWaveform()
            {
                effect_id = EFFECT_ID.PULSING_BREATHING_WAVEFORM;
            }

            public EffectDataPulsingBreathingWaveform(EffectData other) : base(other)
            {
                effect_id = EFFECT_ID.PULSING_BREATHING_WAVEFORM;
            }

            public Color color
            {
                get => EffectBytes.GetColor(parameters, 0);
                set => EffectBytes.SetColor(parameters, 0, value);
            }

            public int period
            {
                set => EffectBytes.SetWord(parameters, 3, value);
            }

            public int intensity
            {
                set => parameters[5] = (byte)value;
            }
        }

        public class EffectDataCycling : EffectData
        {
            public EffectDataCycling()
            {
                effect_id = EFFECT_ID.CYCLING;
            }

            public int period
            {
                set => EffectBytes.SetWord(parameters, 0, value);
            }

            public int intensity
            {
                set => parameters[2] = (byte)value;
            }
        }

        public class EffectDataColorWave : EffectData
        {
            public enum ANIMATION : byte
            {
                CLOCKWISE = 1,
            }

            public EffectDataColorWave()
            {
                effect_id = EFFECT_ID.COLOR_WAVE;
            }

            public Color start_color
            {
                set => EffectBytes.SetColor(parameters, 0, value);
            }

            public Color stop_color
            {
                set => EffectBytes.SetColor(parameters, 3, value);
            }

            public int period
            {
                set => EffectBytes.SetWord(parameters, 6, value);
            }

            public ANIMATION animation
            {
                set => parameters[8] = (byte)value;
            }

            public int intensity
            {
                set => parameters[9] = (byte)value;
            }
        }

        private readonly int _zone_count;

        public Feature8070(int zoneCount) : base(0x8070)
        {
            _zone_count = zoneCount;
        }

        public Task<Info> GetInfo()
        {
            return Task.FromResult(new Info { zone_count = _zone_count });
        }
    }
}
