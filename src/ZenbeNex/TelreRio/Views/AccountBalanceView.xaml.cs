/*
 * Xamarin.Forms content view built entirely from its paired XAML markup.
 */
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Views {
	public partial class AccountBalanceView : ContentView {
		public AccountBalanceView() {
			// Loads the XAML layout into this view.
			this.InitializeComponent();
		}
	}
}
