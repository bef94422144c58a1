using System;
using System.Windows;
using System.Windows.Controls;

namespace OnboardMemoryManager.Components {
	/// <summary>
	/// Interaction logic for HITSDialog.xaml
	/// </summary>
	public partial class HITSDialog : UserControl {
		public HITSDialog() {
			InitializeComponent();
		}

		/// <summary>
		/// The data context is disposed, if disposable, whenever the dialog unloads.
		/// </summary>
		private void HITSDialog_Unloaded(object sender, RoutedEventArgs e) {
			(this.DataContext as IDisposable)?.Dispose();
		}
	}
}
