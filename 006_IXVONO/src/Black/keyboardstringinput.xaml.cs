/*
 * A dialog that collects a string typed on the on-screen keyboard wired to its text box; Cancel
 * and Done set DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IXVONO.Black {
	/// <summary>
	/// Interaction logic for KeyboardStringInput.xaml
	/// </summary>
	public partial class KeyboardStringInput : Window {
		public KeyboardStringInput() {
			this.InitializeComponent();

			ctrlKeyboard.txt = this.txtUserInput;

			this.txtUserInput.Focus();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e) {
			this.DialogResult = false;
		}

		private void btnDone_Click(object sender, RoutedEventArgs e) {
			this.DialogResult = true;
		}

		private void txtUserInput_TextChanged(object sender, TextChangedEventArgs e) {
			// Done is enabled only while the box holds text; the null check covers calls made
			// before btnDone is connected.
			if (btnDone != null) {
				// empty
				if (txtUserInput.Text == String.Empty) {
					btnDone.IsEnabled = false;
				}
				else {
					btnDone.IsEnabled = true;
				}
			}
		}
	}
}
