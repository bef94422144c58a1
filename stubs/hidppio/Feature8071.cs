// Stand-in for the device maker's HID++ library: simulated feature 0x8071, multi-cluster RGB lighting.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace logi.hidppio
{
    public class Feature8071 : HIDDeviceFeature
    {
        public enum EFFECT_ID : byte
        {
            EFFECT_ID_DISABLED = 0,
            DISABLED = EFFECT_ID_DISABLED,
            FIXED = 1,
            CYCLING = 3,
            COLOR_WAVE = 4,
            PULSING_BREATHING_WAVEFORM = 10,
            SNIPE_PULSE_CYAN_PINK = 15,
            NEURAL_WAVE_CYAN_PINK = 16,
            COLOR_CYCLING_CONFIGURABLE = 21,
            COLOR_WAVE_CONFIGURABLE = 22,
            SMOOTH_STAR_BREATHING = 24,
        }

        public class DeviceInfo
        {
            public int rgb_cluster_count;
            public int multi_cluster_effect_count;
        }

        public class RGBClusterInfo
        {
            public int effects_number;
        }

        public class EffectInfo
        {
            public EFFECT_ID effect_id;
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

        public class EffectDataColorWaveConfigurable : EffectData
        {
            public enum ANIMATION : byte
            {
                CLOCKWISE = 1,
            }

            public EffectDataColorWaveConfigurable()
            {
                effect_id = EFFECT_ID.COLOR_WAVE_CONFIGURABLE;
            }

            public int saturation
            {
                set => parameters[0] = (byte)value;
            }

            public int period
            {
                set => EffectBytes.SetWord(parameters, 1, value);
            }

            public int intensity
            {
                set => parameters[3] = (byte)value;
            }

            public ANIMATION animation
            {
                set => parameters[4] = (byte)value;
            }
        }

        public class EffectDataColorCycleConfigurable : EffectData
        {
            public EffectDataColorCycleConfigurable()
            {
                effect_id = EFFECT_ID.COLOR_CYCLING_CONFIGURABLE;
            }

            public int saturation
            {
                set => parameters[0] = (byte)value;
            }

            public int period
            {
                set => EffectBytes.SetWord(parameters, 1, value);
            }

            public int intensity
            {
                set => parameters[3] = (byte)value;
            }
        }

        public class EffectDataSnipePulseCyanPink : EffectData
        {
            public EffectDataSnipePulseCyanPink()
            {
                effect_id = EFFECT_ID.SNIPE_PULSE_CYAN_PINK;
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

        public class EffectDataNeuralWaveCyanPink : EffectData
        {
            public EffectDataNeuralWaveCyanPink()
            {
                effect_id = EFFECT_ID.NEURAL_WAVE_CYAN_PINK;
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

        public class EffectDataSmoothStarBreathing : EffectData
        {
            public EffectDataSmoothStarBreathing()
            {
                effect_id = EFFECT_ID.SMOOTH_STAR_BREATHING;
            }

            public Color first_choice_color
            {
                set => EffectBytes.SetColor(parameters, 0, value);
            }

            public Color second_choice_color
            {
                set => EffectBytes.SetColor(parameters, 3, value);
            }

            public int period
            {
                set => EffectBytes.SetWord(parameters, 6, value);
            }

            public int intensity
            {
                set => parameters[8] = (byte)value;
            }
        }

        /// <summary>Asked as the cluster index, it means the multi-cluster effect list.</summary>
        private const int MULTI_CLUSTER = 0xFF;

        private readonly List<List<EFFECT_ID>> _clusters;
        private readonly List<EFFECT_ID> _multi_cluster_effects;

        /// <param name="clusters">each cluster's effect list, in order</param>
        /// <param name="multiClusterEffects">the effects that span all clusters</param>
        public Feature8071(IEnumerable<IEnumerable<EFFECT_ID>> clusters, IEnumerable<EFFECT_ID> multiClusterEffects) : base(0x8071)
        {
            _clusters = clusters.Select(c => c.ToList()).ToList();
            _multi_cluster_effects = multiClusterEffects.ToList();
        }

        public Task<DeviceInfo> GetDeviceInfo()
        {
            return Task.FromResult(new DeviceInfo { rgb_cluster_count = _clusters.Count, multi_cluster_effect_count = _multi_cluster_effects.Count });
        }

        public Task<RGBClusterInfo> GetRGBClusterInfo(int clusterIndex)
        {
            return Task.FromResult(new RGBClusterInfo { effects_number = _clusters[clusterIndex].Count });
        }

        public Task<EffectInfo> GetEffectInfo(int clusterIndex, int effectIndex)
        {
            List<EFFECT_ID> effects = clusterIndex == MULTI_CLUSTER ? _multi_cluster_effects : _clusters[clusterIndex];
            return Task.FromResult(new EffectInfo { effect_id = effects[effectIndex] });
        }
    }
}
