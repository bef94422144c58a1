using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using OnboardMemoryManager.ViewModels;

namespace OnboardMemoryManager.Components {
	/// <summary>
	/// Interaction logic for HITSDialog.xaml
	/// </summary>
	public partial class HITSDialog : UserControl {
		public HITSDialog() {
			InitializeComponent();
			DataContextChanged += HITSDialog_DataContextChanged;
		}

		/// <summary>
		/// The data context is disposed, if disposable, whenever the dialog unloads.
		/// </summary>
		private void HITSDialog_Unloaded(object sender, RoutedEventArgs e) {
			(this.DataContext as IDisposable)?.Dispose();
		}

		private void HITSDialog_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
			if (e.OldValue is INotifyPropertyChanged oldViewModel) {
				oldViewModel.PropertyChanged -= ViewModel_PropertyChanged;
			}
			if (e.NewValue is INotifyPropertyChanged newViewModel) {
				newViewModel.PropertyChanged += ViewModel_PropertyChanged;
			}
		}

		/// <summary>
		/// Each flip of ValidateNow runs the code's validation rules again without writing the code.
		/// </summary>
		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == "ValidateNow") {
				CodeTextBox.GetBindingExpression(TextBox.TextProperty).ValidateWithoutUpdate();
			}
		}

		private void CodeTextBox_TextChanged(object sender, TextChangedEventArgs e) {
			if (this.DataContext is HITSDialogViewModel viewModel) {
				viewModel.HasText = CodeTextBox.Text.Length > 0;
				// A rejected code stays marked only until it is edited. The edit was validated
				// while the mark was still set, so it is validated and passed on again once the
				// queued change has cleared the rule's wrapper.
				if (viewModel.ManualValidationError) {
					viewModel.ManualValidationError = false;
					Dispatcher.InvokeAsync(() => CodeTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource(), DispatcherPriority.DataBind);
				}
			}
		}

		private void CodeTextBox_ValidationError(object sender, ValidationErrorEventArgs e) {
			if (this.DataContext is HITSDialogViewModel viewModel) {
				viewModel.HasValidationError = Validation.GetHasError(CodeTextBox);
			}
		}
	}
}
