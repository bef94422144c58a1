/*
 * Drives one dialog that either shows a code for the user to copy (share mode) or takes a typed
 * code to import (import mode). It subscribes to the two show-dialog messages when constructed and
 * unsubscribes in Dispose. Each message fills the texts and the mode flag and then sets IsVisible.
 * ActionCommand's availability depends on HasText, ManualValidationError and HasValidationError,
 * whose setters make WPF requery commands. In import mode, toggling ValidateNow triggers
 * validation, and the import callback's result decides whether the dialog closes or shows an
 * error.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Calbelia.ComponentModel;
using OnboardMemoryManager.Helpers;
using OnboardMemoryManager.Messages;

namespace OnboardMemoryManager.ViewModels
{
    /// <summary>
    /// ViewModel for the HITS Code Import Dialog
    /// </summary>
    public class HITSDialogViewModel : ObservableObject, IDisposable
    {
        private bool _isVisible;
        private string _title;
        private string _description;
        private string _helperText;
        private string _code;
        private string _actionButtonText;
        /// <summary>
        /// Decides what ActionCommand does and whether it is enabled regardless of the error flags.
        /// Only the two Show methods set it.
        /// </summary>
        private bool _isShareMode;
        private bool _isReadOnly;
        /// <summary>
        /// Its value has no meaning. Only its changes matter, because each flip raises
        /// PropertyChanged to request validation.
        /// </summary>
        private bool _validateNow;
        private bool _hasText;
        private bool _manualValidationError;
        private bool _hasValidationError;
        /// <summary>
        /// Callback from the import message that returns whether the code was accepted. It is
        /// cleared whenever the dialog closes.
        /// </summary>
        private Func<string, bool> _onImport;

        public bool IsVisible
        {
            get => this._isVisible;
            set
            {
                if (this._isVisible != value)
                {
                    this._isVisible = value;
                    this.OnPropertyChanged("IsVisible");
                }
            }
        }

        public string Title
        {
            get => this._title;
            set
            {
                if (this._title != value)
                {
                    this._title = value;
                    this.OnPropertyChanged("Title");
                }
            }
        }

        public string Description
        {
            get => this._description;
            set
            {
                if (this._description != value)
                {
                    this._description = value;
                    this.OnPropertyChanged("Description");
                }
            }
        }

        public string HelperText
        {
            get => this._helperText;
            set
            {
                if (this._helperText != value)
                {
                    this._helperText = value;
                    this.OnPropertyChanged("HelperText");
                }
            }
        }

        public string Code
        {
            get => this._code;
            set
            {
                // Setting null or empty always raises PropertyChanged, even when the code is
                // already empty, so clearing it always reaches bindings.
                if (this._code != value || string.IsNullOrEmpty(value))
                {
                    this._code = value;
                    this.OnPropertyChanged("Code");
                }
            }
        }

        public string ActionButtonText
        {
            get => this._actionButtonText;
            set
            {
                if (this._actionButtonText != value)
                {
                    this._actionButtonText = value;
                    this.OnPropertyChanged("ActionButtonText");
                }
            }
        }

        public bool IsReadOnly
        {
            get => this._isReadOnly;
            set
            {
                if (this._isReadOnly != value)
                {
                    this._isReadOnly = value;
                    this.OnPropertyChanged("IsReadOnly");
                }
            }
        }

        public bool ValidateNow
        {
            get => this._validateNow;
            set
            {
                if (this._validateNow != value)
                {
                    this._validateNow = value;
                    this.OnPropertyChanged("ValidateNow");
                }
            }
        }

        public bool ManualValidationError
        {
            get => this._manualValidationError;
            set
            {
                if (this._manualValidationError != value)
                {
                    this._manualValidationError = value;
                    this.OnPropertyChanged("ManualValidationError");
                    // Makes WPF ask CanExecuteAction again, since its result reads this flag; the
                    // HasText and HasValidationError setters do the same.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public bool HasText
        {
            get => this._hasText;
            set
            {
                if (this._hasText != value)
                {
                    this._hasText = value;
                    this.OnPropertyChanged("HasText");
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public bool HasValidationError
        {
            get => this._hasValidationError;
            set
            {
                if (this._hasValidationError != value)
                {
                    this._hasValidationError = value;
                    this.OnPropertyChanged("HasValidationError");
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public ICommand BackCommand { get; }
        public ICommand ActionCommand { get; }

        public HITSDialogViewModel()
        {
            this.BackCommand = new RelayCommand(this.ExecuteBack, null);
            this.ActionCommand = new RelayCommand(this.ExecuteAction, this.CanExecuteAction);

            // These subscriptions stay in place until Dispose is called.
            Messenger.Instance.Subscribe<ShowHITSCodeImportDialog>(this.OnShowImportDialog);
            Messenger.Instance.Subscribe<ShowHITSCodeShareDialog>(this.OnShowShareDialog);
        }

        private void OnShowImportDialog(ShowHITSCodeImportDialog message)
        {
            ShowImportDialog(message.OnImportCallback);
        }

        private void OnShowShareDialog(ShowHITSCodeShareDialog message)
        {
            ShowShareDialog(message.Code);
        }

        public void ShowShareDialog(string code)
        {
            // Share mode leaves _onImport and the error flags as they are, because
            // CanExecuteAction ignores them while _isShareMode is true.
            this._isShareMode = true;
            this.Title = Properties.Resources.Share_HITS_Code_Title;
            this.Description = Properties.Resources.Share_HITS_Code_Description;
            this.HelperText = Properties.Resources.Share_HITS_Code_Helper_Text;
            this.ActionButtonText = Properties.Resources.Share_HITS_Code_Button_Text.ToUpper();
            this.Code = code;
            this.IsReadOnly = true;
            this.IsVisible = true;
        }

        public void ShowImportDialog(Func<string, bool> onImport)
        {
            // Resets every input and error flag, so an earlier attempt cannot leave the action
            // disabled or an error shown.
            this._isShareMode = false;
            this._onImport = onImport;
            this.Title = Properties.Resources.Import_With_HITS_Code_Title;
            this.Description = Properties.Resources.Import_With_HITS_Code_Description;
            this.HelperText = Properties.Resources.Import_With_HITS_Code_Helper_Text;
            this.ActionButtonText = Properties.Resources.Import_With_HITS_Code_Button_Text.ToUpper();
            this.Code = string.Empty;
            this.HasText = false;
            this.ManualValidationError = false;
            this.HasValidationError = false;
            this.IsReadOnly = false;
            this.IsVisible = true;
        }

        private void TriggerCodeValidation()
        {
            // Flipping the value guarantees a change notification on every call, whatever the
            // current value is.
            this.ValidateNow = !this.ValidateNow;
        }

        private void ExecuteBack()
        {
            // Back closes without calling the import callback and drops it, so the next import
            // message starts fresh.
            this.Code = string.Empty;
            this.HasText = false;
            this.ManualValidationError = false;
            this.HasValidationError = false;
            this.IsVisible = false;
            this._onImport = null;
        }

        /// <summary>
        /// Example: in import mode with HasText true and both error flags false, this gives true.
        /// If either error flag is true, it gives false until the flag is cleared.
        /// </summary>
        private bool CanExecuteAction()
        {
            // For share mode, always allow (copy button)
            // For import mode, only allow if no validation errors
            return _isShareMode || (HasText && !ManualValidationError && !HasValidationError);
        }

        private void ExecuteAction()
        {           
            if (_isShareMode)
            {
                // Copies the shown code, then hides and clears the dialog; the import callback
                // plays no part here.
                System.Windows.Clipboard.SetText(this.Code);
                this.IsVisible = false;
                this.Code = string.Empty;
                _onImport = null;
            }
            else
            {
                // Errors are cleared first, so the validation started below, not an earlier one,
                // decides whether to continue.
                this.ManualValidationError = false;
                this.HasValidationError = false;
                // Toggling ValidateNow queues binding work. The Invoke below flushes pending work
                // of DataBind priority or higher before HasValidationError is read.
                TriggerCodeValidation();

                // Force synchronous UI update to ensure validation runs
                System.Windows.Application.Current.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.DataBind);

                // Don't proceed if validation failed
                if (this.HasValidationError)
                {
                    // The dialog stays open with the validation error, and the callback is not
                    // called.
                    return;
                }
           
                // With no callback, the code is accepted as it is and the dialog closes.
                if (_onImport != null)
                {
                    // The code is trimmed before the callback sees it; a null code is passed as
                    // null.
                    if (!_onImport(this.Code?.Trim()))
                    {
                        // A rejected code is shown as an error by setting ManualValidationError
                        // and requesting validation again. The dialog stays open with the typed
                        // text.
                        ManuallyFailCodeValidation();
                        return;
                    }
                }
              
                // Success path: hide the dialog, clear the text and flags, and drop the callback.
                this.IsVisible = false;
                this.Code = string.Empty;
                this.ManualValidationError = false;
                this.HasValidationError = false;
                _onImport = null;
            }
        }

        private void ManuallyFailCodeValidation()
        {
            this.ManualValidationError = true;
            this.TriggerCodeValidation();
        }

        public void Dispose()
        {
            // Removes the same two handlers that the constructor registered.
            Messenger.Instance.Unsubscribe<ShowHITSCodeImportDialog>(this.OnShowImportDialog);
            Messenger.Instance.Unsubscribe<ShowHITSCodeShareDialog>(this.OnShowShareDialog);
        }
    }
}
