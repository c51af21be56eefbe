/*
 * Code-behind for a XAML content view whose constructor only loads its compiled markup.
 */
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AdditionalAccountBalanceView : ContentView
	{
		public AdditionalAccountBalanceView ()
		{
			// Builds the XAML-declared children; skipping it leaves the view empty.
			InitializeComponent ();
		}
	}
}
