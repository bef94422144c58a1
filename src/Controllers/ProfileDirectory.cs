/*
 * Keeps two copies of a mouse's onboard profile directory: the directory as read from the device,
 * and an editable copy exposed through Entries. The constructor reads the device synchronously by
 * running the async read on a worker task and blocking until it finishes or is cancelled. Write
 * pushes the editable copy to the device, clears the Virtual flag of written entries and then
 * replaces the stored snapshot.
 */
using logi.hidppio;
using logi.hidppio.errors;
using OnboardMemoryManager.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace OnboardMemoryManager.Controllers
{
    public class ProfileDirectory
    {
        /// <summary>
        /// Directory as read in the constructor, or as left by the last successful Write.
        /// </summary>
        private Models.ProfileDirectory _entries;
        /// <summary>
        /// Editable directory handed out through Entries; its Controller points back at this
        /// instance.
        /// </summary>
        private Models.ProfileDirectory _mutableEntries;
        private logi.hidppio.Feature8100.OnboardProfilesInfo _profilesInfo;
        private HIDMouse _device;

        public ProfileDirectory(Models.HIDMouse hidMouse)
        {
            _device = hidMouse;
            logi.hidppio.Feature8100 f8100 = _device.HidppDeviceHandle.GetFeature<Feature8100>();

            // Wait with the device token blocks the constructor until the read ends. Cancelling
            // the token makes Wait throw OperationCanceledException, and other failures surface
            // wrapped in an AggregateException.
            Task.Run(async () => {
                
                _profilesInfo = await f8100.GetOnboardProfilesInfo();

                List<Feature8100.OnboardProfileDirectoryEntry> rawEntries;
                try {
                    rawEntries = (await f8100.ReadProfileDirectory()).values.ToList();
                }
                catch (Exception e) when (e.Message.Contains("CRC Checksum Failed")) {
                    rawEntries = new List<Feature8100.OnboardProfileDirectoryEntry>();
                }
                
                _entries = new Models.ProfileDirectory(_profilesInfo, rawEntries);
                _mutableEntries = _entries.Clone();

                // With at least one entry and none enabled, the first entry is enabled. Only the
                // editable copy is changed.
                if (_mutableEntries.Count() > 0) {
                    // gotta have one profile active
                    if (_mutableEntries.Where(d => d.Enabled == true).Count() == 0)
                        _mutableEntries[0].Enabled = true;
                }

                _mutableEntries.Controller = this;
            }, _device.CancellationTokenSrc.Token).Wait(_device.CancellationTokenSrc.Token);
        }

        public Models.ProfileDirectory Entries { get { return _mutableEntries; } }
        
        /// <summary>
        /// Does nothing unless the editable copy is marked modified.
        /// </summary>
        public async Task Write() {
            if (!_mutableEntries.IsModified)
                return;
            
            //  enforce at least one active profile when there are populated profiles
            if (_mutableEntries.Count() > 0) {
                // gotta have one profile active
                if (_mutableEntries.Where(d => d.Enabled == true).Count() == 0)
                    _mutableEntries[0].Enabled = true;
            }

            // Validate runs before GetDirectory, so the list written is built from the validated
            // entries.
            _mutableEntries.Validate();
            IReadOnlyList<Feature8100.OnboardProfileDirectoryEntry> directory = _mutableEntries.GetDirectory();

            // Only ResponseError is caught. It is logged and shown in a message box through the
            // application dispatcher so the box runs on the UI thread, and the directory stays
            // modified so that the next write tries it again.
            try {
                await _device.HidppDeviceHandle
                             .GetFeature<Feature8100>()
                             .WriteProfileDirectory(directory.ToList());
            } catch (ResponseError e) {
                System.Console.WriteLine(
                    "Exception caught in profile directory write, {0}\nError code: {1}\nRequest: {2}\nResponse {3}",
                    e.Message,
                    e.ErrorCode,
                    e.Request,
                    e.Response);
                System.Windows.Application.Current.Dispatcher.Invoke(() => {
                    System.Windows.MessageBox.Show(String.Format("Device raised an exception during profile " +
                                                    "directory write: {0}\nError code: {1}\nRequest: {2}\nResponse {3}",
                                                    e.Message,
                                                    e.ErrorCode,
                                                    e.Request,
                                                    e.Response
                                                    ),
                                                    "Error",
                                                    System.Windows.MessageBoxButton.OK,
                                                    System.Windows.MessageBoxImage.Error);
                });
                // The early return leaves IsModified and the Virtual flags as they were.
                return;
            }

            // Profiles are not considered virtual if they are added to the directory and
            //  successfully written.
            foreach (Feature8100.OnboardProfileDirectoryEntry entry in directory) {
                foreach (OnboardProfileDirectoryEntry mutableEntry in _mutableEntries) {
                    // For each written entry, the first matching editable entry that is still
                    // virtual is cleared, and the inner loop stops there.
                    if (entry == mutableEntry.GetEntry()) {
                        // special appended virtual if in mutable/model profile dir
                        if (mutableEntry.Virtual) {
                            // new entries are virtual
                            mutableEntry.Virtual = false;
                            break;
                        }
                    }
                }
            }

            // This is reached only after a successful write; the snapshot is then rebuilt from the
            // editable copy.
            _mutableEntries.IsModified = false;
            _entries = _mutableEntries.Clone();
        }
    }
}
