/*
 * Models the onboard profile directory as an ordered list of entry wrappers, padded to the
 * device's profile count. The constructor copies the native entries and fills any shortfall with
 * disabled virtual entries on free sectors. GetDirectory turns the list back into native entries
 * and trims trailing padding. Each added entry is watched, so edits set IsModified, and Validate
 * checks the list against the sector and profile counts.
 */
using OnboardMemoryManager.Controllers;
using static logi.hidppio.Feature8100;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace OnboardMemoryManager.Models
{
    public class ProfileDirectory : IEnumerable<OnboardProfileDirectoryEntry>, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private Controllers.ProfileDirectory _controller;
        private List<OnboardProfileDirectoryEntry> _entries;
        /// <summary>
        /// Supplies profile_count, the entry limit, and sector_count, the exclusive upper sector
        /// bound in ValidateEntry.
        /// </summary>
        private OnboardProfilesInfo _profilesInfo;
        private bool _isModified;

        public ProfileDirectory(OnboardProfilesInfo profilesInfo, List<logi.hidppio.Feature8100.OnboardProfileDirectoryEntry> nativeEntries)
        {
            this._profilesInfo = profilesInfo;
            this._entries = new List<OnboardProfileDirectoryEntry>();

            // More native entries than profile_count makes Add throw here.
            foreach (logi.hidppio.Feature8100.OnboardProfileDirectoryEntry nativeEntry in nativeEntries)
            {
                logi.hidppio.Feature8100.OnboardProfileDirectoryEntry entry = nativeEntry.Clone();

                this.Add(new OnboardProfileDirectoryEntry(entry));
            }

            // Each padding entry takes the lowest unused sector from 1 to profile_count. With
            // profile_count 3 and one native entry on sector 2, padding goes to sector 1 and then
            // sector 3.
            for (int i = this._entries.Count(); i < this._profilesInfo.profile_count; i++)
            {
                List<int> occupiedSectors = this._entries.Select(d => d.Sector).ToList();

                int virtualSector = 0;
                for (int j = 1; j <= this._profilesInfo.profile_count; j++)
                {
                    if (!occupiedSectors.Contains(j))
                    {
                        virtualSector = j;
                        break;
                    }
                }

                if (virtualSector == 0) {
                    throw new Exception("Unable to find free sector for virtual profile entry");
                }

                this.Add(new OnboardProfileDirectoryEntry(virtualSector, false, true));
            }
        }

        /// <summary>
        /// Stops at the last entry that is enabled or non-virtual, dropping only trailing disabled
        /// padding. For real, padding, enabled padding, padding, the first three are returned;
        /// all-disabled padding gives an empty list.
        /// </summary>
        public IReadOnlyList<logi.hidppio.Feature8100.OnboardProfileDirectoryEntry> GetDirectory()
        {
            List<logi.hidppio.Feature8100.OnboardProfileDirectoryEntry> result = new List<logi.hidppio.Feature8100.OnboardProfileDirectoryEntry>();

            OnboardProfileDirectoryEntry lastEnabledOrNonVirtualEntry = null;
            foreach (OnboardProfileDirectoryEntry wrapper in this._entries)
            {
                if (wrapper.Enabled || !wrapper.Virtual)
                {
                    lastEnabledOrNonVirtualEntry = wrapper;
                }
            }

            if (lastEnabledOrNonVirtualEntry != null)
            {
                foreach (OnboardProfileDirectoryEntry wrapper in this._entries)
                {
                    result.Add(wrapper.GetEntry());

                    if (wrapper == lastEnabledOrNonVirtualEntry)
                    {
                        break;
                    }
                }
            }

            return result.AsReadOnly();
        }

        /// <summary>
        /// Rebuilt from GetDirectory, so trailing padding is regenerated and any surviving virtual
        /// entry comes back non-virtual. IsModified and Controller are not carried over.
        /// </summary>
        public ProfileDirectory Clone()
        {
            return new ProfileDirectory(this._profilesInfo, this.GetDirectory().ToList());
        }

        public override bool Equals(object obj)
        {
            ProfileDirectory directory = obj as ProfileDirectory;
            if (directory == null)
            {
                return false;
            }

            // With equal counts, an empty set difference means each entry here has an equal one
            // there. Index is part of entry equality, so order matters.
            if (this.Count() != directory.Count())
            {
                return false;
            }

            return this.Except(directory).Count() == 0;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Padding entries are checked too, and a sector shared by two entries fails even if each
        /// is valid alone.
        /// </summary>
        public void Validate()
        {
            foreach (OnboardProfileDirectoryEntry entry in this._entries)
            {
                this.ValidateEntry(entry);
            }

            if (new HashSet<int>(this._entries.Select(d => d.Sector)).Count != this._entries.Count)
            {
                throw new Exception("Sector exists multiple times in directory");
            }

            // A constructed directory holds exactly profile_count entries, so this fails only
            // after direct misuse.
            if (this._entries.Count == 0 || this._entries.Count > this._profilesInfo.profile_count)
            {
                throw new Exception("Profiles count out of range");
            }

            if (this._entries.Where(d => d.Enabled).Count() == 0)
            {
                throw new Exception("At least one profile must be enabled");
            }
        }

        public void ValidateEntry(OnboardProfileDirectoryEntry entry)
        {
            if (entry.Sector == 0)
            {
                throw new Exception("Sector address cannot point to directory");
            }

            // Valid sectors run from 1 to sector_count minus 1; with sector_count 16, sector 15
            // passes and 16 fails.
            if (entry.Sector < 0 || entry.Sector >= this._profilesInfo.sector_count)
            {
                throw new Exception("Sector address out of range");
            }
        }

        public bool IsModified
        {
            get
            {
                return this._isModified;
            }

            set
            {
                if (value != this._isModified)
                {
                    this._isModified = value;
                    this.OnPropertyChanged(nameof(IsModified));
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

                    // The entries' Controller notifications are ignored by onWrappedEntryModified,
                    // so this does not mark the directory modified.
                    foreach (OnboardProfileDirectoryEntry entry in this._entries)
                    {
                        entry.Controller = this._controller;
                    }

                    this.OnPropertyChanged(nameof(Controller));
                }
            }
        }

        public IEnumerator<OnboardProfileDirectoryEntry> GetEnumerator()
        {
            return this._entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._entries.GetEnumerator();
        }

        public int Count()
        {
            return this._entries.Count();
        }

        /// <summary>
        /// Zero-based, while Index is one-based: this[0].Index is 1.
        /// </summary>
        public OnboardProfileDirectoryEntry this[int index]
        {
            get
            {
                return this._entries[index];
            }
        }

        public void Add(OnboardProfileDirectoryEntry item)
        {
            // Checked before subscribing, so a rejected entry gets no handler.
            if (this._entries.Count() >= this._profilesInfo.profile_count)
            {
                throw new Exception("Profile count exceeds max allowable");
            }

            // The handler is attached before Index is set; it leaves Index and Controller changes
            // out, so a directory just built is unmodified.
            item.PropertyChanged += this.onWrappedEntryModified;
            item.Controller = this._controller;
            // Next one-based position: the third entry added gets Index 3.
            item.Index = this._entries.Count() + 1;
            this._entries.Add(item);
        }

        void onWrappedEntryModified(object sender, PropertyChangedEventArgs e) {
            // Index and Controller are set by the directory itself, in Add and in its Controller
            // setter, and change nothing it writes to the device.
            if (e.PropertyName == nameof(OnboardProfileDirectoryEntry.Index) || e.PropertyName == nameof(OnboardProfileDirectoryEntry.Controller))
            {
                return;
            }

            // The entry's own property name is raised on the directory as well.
            this.IsModified = true;
            this.OnPropertyChanged(e.PropertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
