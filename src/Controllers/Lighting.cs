/*
 * Builds the list of lighting effects a device offers, for the UI to bind to through Options and
 * IsSupported. Init clears the list and first rejects the product IDs listed in
 * canSupportLighting. It then queries feature 0x8071 and falls back to 0x8070 only when 0x8071 is
 * absent. Each branch fills Options with LightingOption entries whose Title maps the effect ID to
 * a localized label. IsSupported is raised when a listed effect or a lighting zone is found.
 */
using logi.hidppio;
using logi.hidppio.errors;

using Calbelia.ComponentModel;
using OnboardMemoryManager.Models;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace OnboardMemoryManager.Controllers {
    public sealed class Lighting : ObservableObject {
        /// <summary>
        /// One selectable effect, identified by its numeric effect ID; Title is derived from that
        /// ID when it is read.
        /// </summary>
        public class LightingOption: ObservableObject {
            private int _effect_id;

            /// <summary>
            /// Configurable cycling and wave variants share the label of their basic effect. Any ID
            /// without a case gets an empty string.
            /// </summary>
            public static string EffectToString(logi.hidppio.Feature8071.EFFECT_ID effectID) {
                switch (effectID) {
                    case Feature8071.EFFECT_ID.EFFECT_ID_DISABLED:
                        return Properties.Resources.Lighting_Effect_Off;
                    case Feature8071.EFFECT_ID.PULSING_BREATHING_WAVEFORM:
                        return Properties.Resources.Lighting_Effect_Breathing;
                    case Feature8071.EFFECT_ID.CYCLING:
                    case Feature8071.EFFECT_ID.COLOR_CYCLING_CONFIGURABLE:
                        return Properties.Resources.Lighting_Effect_Cycling;
                    case Feature8071.EFFECT_ID.FIXED:
                        return Properties.Resources.Lighting_Effect_Fixed;
                    case Feature8071.EFFECT_ID.COLOR_WAVE:
                    case Feature8071.EFFECT_ID.COLOR_WAVE_CONFIGURABLE:
                        return Properties.Resources.Lighting_Effect_Color_Wave;
                    case Feature8071.EFFECT_ID.SNIPE_PULSE_CYAN_PINK:
                        return Properties.Resources.Lighting_Effect_Snipe_Pulse_Cyan_Pink;
                    case Feature8071.EFFECT_ID.NEURAL_WAVE_CYAN_PINK:
                        return Properties.Resources.Lighting_Effect_Neural_Wave_Cyan_Pink;
                    case Feature8071.EFFECT_ID.SMOOTH_STAR_BREATHING:
                        return Properties.Resources.Lighting_Effect_Smooth_Star_Breathing;
                    default:
                        return "";
                }
            }

            /// <summary>
            /// The int is cast to the enum, so IDs added by Add8070Options are labelled through the
            /// same switch.
            /// </summary>
            public string Title => EffectToString((Feature8071.EFFECT_ID) EffectID);
            
            public int EffectID {
                get { return _effect_id; }
                set {
                    if (value != _effect_id) {
                        _effect_id = value;
                        OnPropertyChanged(nameof(EffectID));
                    }
                }
            }
        }

        /// <summary>
        /// Public field that Init clears and refills on each call.
        /// </summary>
        public ObservableCollection<LightingOption> Options = new ObservableCollection<LightingOption>();
        private Models.HIDDevice _hidDevice;
        
        private bool _supports_lighting;

        public Lighting(Models.HIDDevice device) {
            _hidDevice = device;
        }

        /// <summary>
        /// Clear runs before the product check, so an excluded device ends with an empty list
        /// rather than a stale one.
        /// </summary>
        public async Task Init() {
            Options.Clear();
            if (!canSupportLighting())
                return;
            // 0x8071 takes priority; 0x8070 is queried only when 0x8071 is missing.
            if (await _hidDevice.HidppDeviceHandle.HasFeature(0x8071)) {
                await Add8071Options();
            }
            else if (await _hidDevice.HidppDeviceHandle.HasFeature(0x8070)) {
                await Add8070Options();
            }
        }

        /// <summary>
        /// Collects the effects that every RGB cluster supports, then adds the multi-cluster
        /// effects. Only the IDs in the switch below become options.
        /// </summary>
        private async Task Add8071Options() {
            Feature8071 f8071 = _hidDevice.HidppDeviceHandle.GetFeature<Feature8071>();
            Feature8071.DeviceInfo deviceInfo = await f8071.GetDeviceInfo();

            HashSet<Feature8071.EFFECT_ID> supported_effects = new HashSet<Feature8071.EFFECT_ID>();

            for (int rgb_cluster_index = 0;
                rgb_cluster_index < deviceInfo.rgb_cluster_count;
                rgb_cluster_index++) {
                // Each cluster gets its own set, so each cluster's effects are combined with the
                // running result only after the whole cluster has been read.
                HashSet<Feature8071.EFFECT_ID> cluster_supported_effects = new HashSet<Feature8071.EFFECT_ID>();
                Feature8071.RGBClusterInfo rgb_cluster_info = await f8071.GetRGBClusterInfo(rgb_cluster_index);
                for (int rgb_effect_index = 0;
                    rgb_effect_index < rgb_cluster_info.effects_number;
                    rgb_effect_index++) {
                    Feature8071.EffectInfo effect_info = await f8071.GetEffectInfo(rgb_cluster_index, rgb_effect_index);
                    cluster_supported_effects.Add(effect_info.effect_id);
                }
                // The first cluster seeds the set and each later cluster intersects with it. For
                // example, cluster 0 offering {FIXED, CYCLING} and cluster 1 offering {FIXED}
                // leaves {FIXED}.
                if (rgb_cluster_index == 0)
                    supported_effects.UnionWith(cluster_supported_effects);
                else
                    supported_effects.IntersectWith(cluster_supported_effects);
            }

            for (int multi_cluster_effect_index = 0;
                multi_cluster_effect_index < deviceInfo.multi_cluster_effect_count;
                multi_cluster_effect_index++) {
                // 0xFF is passed in place of a cluster index for multi-cluster effects. These are
                // added directly and bypass the per-cluster intersection.
                Feature8071.EffectInfo effect_info = await f8071.GetEffectInfo(0xFF,
                    multi_cluster_effect_index);
                supported_effects.Add(effect_info.effect_id);
            }

            // HashSet enumeration order is unspecified, so the order of Options follows the set
            // and not the effect ID.
            foreach (Feature8071.EFFECT_ID effect_id in supported_effects) {
                switch (effect_id) {
                    // Always Add Disabled
                    case Feature8071.EFFECT_ID.EFFECT_ID_DISABLED:
                        // Adding the disabled option does not set IsSupported. A device offering
                        // only this ID therefore has one option but stays unsupported.
                        Options.Add(new LightingOption {EffectID = (byte) effect_id});
                        break;
                    // Add Whitelisted Opts
                    case Feature8071.EFFECT_ID.FIXED:
                    case Feature8071.EFFECT_ID.CYCLING:
                    case Feature8071.EFFECT_ID.COLOR_WAVE:
                    case Feature8071.EFFECT_ID.PULSING_BREATHING_WAVEFORM:
                    case Feature8071.EFFECT_ID.SNIPE_PULSE_CYAN_PINK:
                    case Feature8071.EFFECT_ID.NEURAL_WAVE_CYAN_PINK:
                    
                    case Feature8071.EFFECT_ID.COLOR_CYCLING_CONFIGURABLE:
                    case Feature8071.EFFECT_ID.COLOR_WAVE_CONFIGURABLE:
                    case Feature8071.EFFECT_ID.SMOOTH_STAR_BREATHING:
                        Options.Add(new LightingOption {EffectID = (byte) effect_id});
                        IsSupported = true;
                        break;
                    // Effect IDs not listed above are dropped without an option.
                    default:
                        break;
                }
            }
        }

        private async Task Add8070Options() {
            Feature8070 f8070 = _hidDevice.HidppDeviceHandle.GetFeature<Feature8070>();
            // When bit 0x40 of the descriptor options is set, no options are added and IsSupported
            // keeps its current value.
            if ((f8070.Descr.Options & 0x40) != 0)
                return;
            Feature8070.Info info = await f8070.GetInfo();
            // Any zone count above zero counts as support.
            IsSupported = info.zone_count > 0;
            if (IsSupported) {
                // Four fixed effect IDs are offered; their labels come from EffectToString through
                // Title.
                Options.Add(new LightingOption { EffectID = 0 });
                Options.Add(new LightingOption { EffectID = 1 });
                Options.Add(new LightingOption { EffectID = 3 });
                Options.Add(new LightingOption { EffectID = 10 });
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsSupported {
            get { return _supports_lighting; }
            set {
                if (value != _supports_lighting) {
                    _supports_lighting = value;
                    OnPropertyChanged(nameof(IsSupported));
                }
            }
        }

        /* The devices with the ProductIDs below do not support Lighting effects, but their
            feature, either 8071 or 8070 has options that are enabled. This check
            excludes them by the device ProductID.
        */
        private bool canSupportLighting() {
            // The cast to ulong lets the 64-bit literals match. Any other ID returns true.
            switch ((ulong)_hidDevice.ProductID) {
                case 0x406C_C539_0000_0000:
                case 0x4074_0000_0000_0000:
                case 0xB024_4085_0000_0000:
                    return false; 
                default:
                    return true; 
            }
        }
    }
}
