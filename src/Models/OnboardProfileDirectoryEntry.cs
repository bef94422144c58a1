/*
 * Wraps a native onboard-profile directory entry, exposing its sector and enabled flag next to an
 * Index, a Virtual flag and a Controller that exist only on the wrapper. Each setter raises
 * PropertyChanged only when the value actually changes. The owning directory relies on those
 * events to track edits.
 */
using OnboardMemoryManager.Controllers;
using static logi.hidppio.Feature8100;
using System.ComponentModel;

namespace OnboardMemoryManager.Models
{
    public class OnboardProfileDirectoryEntry : INotifyPropertyChanged
    {
        /// <summary>
        /// Owned by this wrapper; Clone and GetEntry hand out the native Clone's result rather than
        /// this instance.
        /// </summary>
        protected logi.hidppio.Feature8100.OnboardProfileDirectoryEntry _entry;
        /// <summary>
        /// True for entries built from a bare sector number, as ProfileDirectory does for padding.
        /// </summary>
        protected bool _virtual;
        /// <summary>
        /// One-based position assigned by the owning directory; it stays 0 until then.
        /// </summary>
        protected int _index;
        protected Controllers.ProfileDirectory _controller;

        public event PropertyChangedEventHandler PropertyChanged;

        public OnboardProfileDirectoryEntry(logi.hidppio.Feature8100.OnboardProfileDirectoryEntry entry)
        {
            this._entry = entry;
        }

        /// <summary>
        /// Builds a fresh native entry; Index stays 0 until a directory assigns it.
        /// </summary>
        public OnboardProfileDirectoryEntry(int sector, bool enabled, bool virt)
        {
            this._entry = new logi.hidppio.Feature8100.OnboardProfileDirectoryEntry();
            this._entry.sector = sector;
            this._entry.enabled = enabled;
            this._virtual = virt;
        }

        /// <summary>
        /// Copies Index and Virtual but not Controller, so a clone starts detached. Its initializer
        /// setters fire before any handler can subscribe.
        /// </summary>
        public OnboardProfileDirectoryEntry Clone()
        {
            return new OnboardProfileDirectoryEntry(this._entry.Clone()) { Index = this.Index, Virtual = this.Virtual };
        }

        public override bool Equals(object obj)
        {
            OnboardProfileDirectoryEntry wrapper = obj as OnboardProfileDirectoryEntry;
            if (wrapper == null)
            {
                return false;
            }

            // Compares the native entries with that type's ==, plus Virtual and Index, so the same
            // sector at a different position is unequal.
            return this._entry == wrapper._entry && this._virtual == wrapper._virtual && this._index == wrapper._index;
        }

        public override int GetHashCode()
        {
            // From the fields Equals compares, so equal entries hash alike.
            return (this._entry.sector, this._entry.enabled, this._virtual, this._index).GetHashCode();
        }

        public bool Enabled
        {
            get
            {
                return this._entry.enabled;
            }

            set
            {
                if (value != this._entry.enabled)
                {
                    this._entry.enabled = value;
                    this.OnPropertyChanged(nameof(Enabled));
                }
            }
        }

        public int Sector
        {
            get
            {
                return this._entry.sector;
            }

            set
            {
                if (value != this._entry.sector)
                {
                    this._entry.sector = value;
                    this.OnPropertyChanged(nameof(Sector));
                }
            }
        }

        public int Index
        {
            get
            {
                return this._index;
            }

            set
            {
                if (value != this._index)
                {
                    this._index = value;
                    this.OnPropertyChanged(nameof(Index));
                }
            }
        }

        public bool Virtual
        {
            get
            {
                return this._virtual;
            }

            set
            {
                if (value != this._virtual)
                {
                    this._virtual = value;
                    this.OnPropertyChanged(nameof(Virtual));
                }
            }
        }

        public Controllers.ProfileDirectory Controller
        {
            get
            {
                return this._controller;
            }

            set
            {
                if (value != this._controller)
                {
                    this._controller = value;
                    this.OnPropertyChanged(nameof(Controller));
                }
            }
        }

        /// <summary>
        /// Callers get the native Clone's result, so editing it neither changes this wrapper nor
        /// raises change events.
        /// </summary>
        public logi.hidppio.Feature8100.OnboardProfileDirectoryEntry GetEntry()
        {
            return this._entry.Clone();
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
