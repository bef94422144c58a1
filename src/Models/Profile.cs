/*
 * Holds one profile's display and state values for binding, raising PropertyChanged for each value
 * that changes. Device is a plain reference with no notification. The dispose pattern is in place,
 * but Dispose(bool) is empty here, leaving cleanup to overrides.
 */
using System;
using System.ComponentModel;

namespace OnboardMemoryManager.Models
{
    public class Profile : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Set without a change notification, so bindings are not told of a new Device.
        /// </summary>
        private Device _device;
        private string _title = "";
        private int _profile_id;
        private bool _enabled;
        private bool _active;
        private bool _advanced;
        private int _lightingEffectID;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Finalization is suppressed first, so the finalizer never runs Dispose(false) on an
        /// object already disposed.
        /// </summary>
        public void Dispose()
        {
            System.GC.SuppressFinalize(this);
            this.Dispose(true);
        }

        /// <summary>
        /// Runs only when Dispose was never called, passing false to mark finalizer-time cleanup.
        /// </summary>
        ~Profile()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Overrides receive true from Dispose and false from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {

        }

        public Device Device
        {
            get
            {
                return this._device;
            }

            set
            {
                this._device = value;
            }
        }

        /// <summary>
        /// A change also raises Title, so anything bound to Title reads it again even though _title
        /// is untouched.
        /// </summary>
        public int ProfileID
        {
            get
            {
                return this._profile_id;
            }

            set
            {
                if (value != this._profile_id)
                {
                    this._profile_id = value;
                    this.OnPropertyChanged(nameof(ProfileID));
                    this.OnPropertyChanged(nameof(Title));
                }
            }
        }

        /// <summary>
        /// Starts as an empty string and is null only if a caller assigns null.
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }

            set
            {
                if (value != this._title)
                {
                    this._title = value;
                    this.OnPropertyChanged(nameof(Title));
                }
            }
        }

        /// <summary>
        /// Assigning the current value raises nothing, as in the other setters here.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return this._enabled;
            }

            set
            {
                if (value != this._enabled)
                {
                    this._enabled = value;
                    this.OnPropertyChanged(nameof(Enabled));
                }
            }
        }

        public bool Active
        {
            get
            {
                return this._active;
            }

            set
            {
                if (value != this._active)
                {
                    this._active = value;
                    this.OnPropertyChanged(nameof(Active));
                }
            }
        }

        public bool Advanced
        {
            get
            {
                return this._advanced;
            }

            set
            {
                if (value != this._advanced)
                {
                    this._advanced = value;
                    this.OnPropertyChanged(nameof(Advanced));
                }
            }
        }

        /// <summary>
        /// Setting the same id twice gives only one notification.
        /// </summary>
        public int LightingEffectID
        {
            get
            {
                return this._lightingEffectID;
            }

            set
            {
                if (value != this._lightingEffectID)
                {
                    this._lightingEffectID = value;
                    this.OnPropertyChanged(nameof(LightingEffectID));
                }
            }
        }
    }
}
