/*
 * A bindable DPI slot of a profile. It holds the current X, Y and LOD values, a saved copy of
 * each, its slot index, and flags for selected, enabled, shift, default and linked. Every setter
 * notifies only on a real change, through two events: the standard PropertyChanged and
 * OnPropertyChange, which also hands over the DPI itself. InitializeDPI writes each current value
 * and its saved copy together and replaces zeros with defaults. IsDPIValid and FindNearestValid
 * test a value against the X ranges, or the Y ranges when asked, or snap it onto them.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using logi.hidppio;
using OnboardMemoryManager.Helpers;

namespace OnboardMemoryManager.Models
{
    public class DPI : INotifyPropertyChanged
    {
        private ReadOnlyCollection<DPIRange> supportedDPIRange;
        private ReadOnlyCollection<DPIRange> _supportedDPIRangeY;
        private int dpivalue;
        /// <summary>
        /// The Saved* fields are written alongside their current values by InitializeDPI.
        /// Afterwards only their own setters change them, so a current value can move away from its
        /// saved copy.
        /// </summary>
        private int _savedValue;
        private int dpiyvalue;
        private int _savedYValue;
        private int lodvalue;
        private int _savedLODValue;
        private int order;
        private bool selected;
        private bool enabled;
        private bool isDPIShift;
        private bool isDefault;
        private bool isLinked;

        public ReadOnlyCollection<DPIRange> SupportedDPIRange
        {
            get => supportedDPIRange;
            set
            {
                if (value != supportedDPIRange)
                {
                    supportedDPIRange = value;
                    OnPropertyChanged(nameof(SupportedDPIRange));
                }
            }
        }

        public ReadOnlyCollection<DPIRange> SupportedDPIRangeY
        {
            get => _supportedDPIRangeY;
            set
            {
                if (value != _supportedDPIRangeY)
                {
                    _supportedDPIRangeY = value;
                    OnPropertyChanged(nameof(SupportedDPIRangeY));
                }
            }
        }

        public int Value
        {
            get => dpivalue;
            set
            {
                if (value != dpivalue)
                {
                    dpivalue = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        public int SavedValue
        {
            get => _savedValue;
            set
            {
                if (value != _savedValue)
                {
                    _savedValue = value;
                    OnPropertyChanged(nameof(SavedValue));
                }
            }
        }

        public int YValue
        {
            get => dpiyvalue;
            set
            {
                if (value != dpiyvalue)
                {
                    dpiyvalue = value;
                    OnPropertyChanged(nameof(YValue));
                }
            }
        }

        public int SavedYValue
        {
            get => _savedYValue;
            set
            {
                if (value != _savedYValue)
                {
                    _savedYValue = value;
                    OnPropertyChanged(nameof(SavedYValue));
                }
            }
        }

        public int LODValue
        {
            get => lodvalue;
            set
            {
                if (value != lodvalue)
                {
                    lodvalue = value;
                    OnPropertyChanged(nameof(LODValue));
                }
            }
        }

        public int SavedLODValue
        {
            get => _savedLODValue;
            set
            {
                if (value != _savedLODValue)
                {
                    _savedLODValue = value;
                    OnPropertyChanged(nameof(SavedLODValue));
                }
            }
        }

        public int Order
        {
            get => order;
            set
            {
                if (value != order)
                {
                    order = value;
                    OnPropertyChanged(nameof(Order));
                }
            }
        }

        public bool Selected
        {
            get => selected;
            set
            {
                if (value != selected)
                {
                    selected = value;
                    OnPropertyChanged(nameof(Selected));
                }
            }
        }

        public bool Enabled
        {
            get => enabled;
            set
            {
                if (value != enabled)
                {
                    enabled = value;
                    OnPropertyChanged(nameof(Enabled));
                }
            }
        }

        public bool IsDPIShift
        {
            get => isDPIShift;
            set
            {
                if (value != isDPIShift)
                {
                    isDPIShift = value;
                    OnPropertyChanged(nameof(IsDPIShift));
                }
            }
        }

        public bool IsDefault
        {
            get => isDefault;
            set
            {
                if (value != isDefault)
                {
                    isDefault = value;
                    OnPropertyChanged(nameof(IsDefault));
                }
            }
        }

        public bool IsLinked
        {
            get => isLinked;
            set
            {
                if (value != isLinked)
                {
                    isLinked = value;
                    OnPropertyChanged(nameof(IsLinked));
                }
            }
        }

        /// <summary>
        /// Defaults are 800 for X and Y, LOD 2, slot 0, every flag false, and no ranges. With no
        /// ranges, any value passes IsDPIValid.
        /// </summary>
        public DPI()
        {
            Value = 800;
            SavedValue = 800;
            YValue = 800;
            SavedYValue = 800;
            LODValue = 2;
            SavedLODValue = 2;
            Order = 0;
            Selected = false;
            Enabled = false;
            IsDPIShift = false;
            IsDefault = false;
            IsLinked = false;
            SupportedDPIRange = null;
            SupportedDPIRangeY = null;
        }

        /// <summary>
        /// A slot of owner's table. order is the 1-based slot number, so Order is order - 1, the
        /// 0-based slot index; order -1 makes a placeholder with Order -1, which matches no slot.
        /// value 0 is an empty slot: it starts disabled, at the InitializeDPI defaults. The ranges
        /// are the owner's X and Y ranges.
        /// </summary>
        public DPI(HIDProfile owner, int order, int value) : this()
        {
            Order = order > 0 ? order - 1 : -1;
            Enabled = value > 0;
            // A null range set on the owner leaves the range null. Then IsDPIValid accepts every
            // value and FindNearestValid returns its input unchanged.
            SupportedDPIRange = owner.SupportedDPIRanges?.ranges;
            SupportedDPIRangeY = owner.SupportedDPIRangesY?.ranges;
            InitializeDPI(value);
        }

        /// <summary>
        /// A zero argument means "use the default". Example: InitializeDPI(1600) gives X 1600, Y
        /// 1600 (copied from X) and LOD 2. Non-zero values, negatives included, pass through
        /// unchanged.
        /// </summary>
        public void InitializeDPI(int dpi, int dpiy = 0, int lod = 0)
        {
            // Default to 800 dpi if valid value not provided.
            if (dpi == 0)
            {
                dpi = 800;
            }
            // Default dpi Y to dpi if looks like dpi Y is not active.
            if (dpiy == 0)
            {
                dpiy = dpi;
            }
            // Default LOD to 2 if valid value not provided.
            if (lod == 0)
            {
                lod = 2;
            }
            // Current and saved values are set to the same numbers, so the slot starts with
            // nothing differing from its saved state.
            Value = dpi;
            SavedValue = dpi;
            YValue = dpiy;
            SavedYValue = dpiy;
            LODValue = lod;
            SavedLODValue = lod;
        }

        public override string ToString()
        {
            return $"Value={Value} YValue={YValue} Linked={IsLinked} LOD={LODValue} Order/Index={Order} Current DPI (Active profile only)={Selected} Enabled={Enabled} GShift={IsDPIShift} Default={IsDefault}.";
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised right after PropertyChanged with the same property name. Listeners get the sender
        /// already typed as DPI.
        /// </summary>
        public event Action<DPI, PropertyChangedEventArgs> OnPropertyChange;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            if (OnPropertyChange != null) { OnPropertyChange(this, new PropertyChangedEventArgs(propertyName)); };
        }

        // --- helpers ---
        public bool IsDPIValid(int dpi, bool useRangeY = false)
        {
            // A null range list or a DPI of 0 counts as valid. Otherwise the value must lie inside
            // some range, both ends included, and be a multiple of that range's step. Example: in
            // a range of 400 to 3200 with step 50, 1650 passes and 1625 fails.
            Func<int, ReadOnlyCollection<DPIRange>, bool> check = (d, r) => {
                if (r == null || d == 0) return true;
                foreach (var range in r)
                {
                    if (range.start <= d && range.end >= d && (d % range.step) == 0) return true;
                }
                return false;
            };

            // The Y ranges are used only when requested and present. Otherwise the X ranges
            // decide, so a device without Y ranges checks Y values against X.
            if (useRangeY && SupportedDPIRangeY != null)
                return check(dpi, SupportedDPIRangeY);

            return check(dpi, SupportedDPIRange);
        }

        public int FindNearestValid(int dpi, bool useRangeY = false)
        {
            // Snaps the value onto each range in turn and keeps the closest result. An empty range
            // list returns 0, because best never changes.
            Func<int, ReadOnlyCollection<DPIRange>, int> nearest = (d, r) => {
                if (r == null) return d;
                int best = 0;
                int bestDist = int.MaxValue;

                foreach (var range in r)
                {
                    // round to nearest step
                    int snapped = (int)Math.Round(d / (float)range.step) * range.step;
                    // clamp into range
                    snapped = MathHelpers.Clamp<int>(snapped, range.start, range.end);

                    // Ties keep the earlier range. Example: ranges 100 to 1000 step 50 and 1000 to
                    // 8000 step 100, input 1130. The first range gives 1150, clamped to 1000, a
                    // distance of 130. The second gives 1100, a distance of 30, so the result is
                    // 1100.
                    int dist = Math.Abs(snapped - d);
                    if (dist < bestDist)
                    {
                        bestDist = dist;
                        best = snapped;
                    }
                }

                return best;
            };

            // Same fallback as IsDPIValid: the X ranges apply unless Y is asked for and present.
            if (useRangeY && SupportedDPIRangeY != null)
                return nearest(dpi, SupportedDPIRangeY);

            return nearest(dpi, SupportedDPIRange);
        }

    }
}
