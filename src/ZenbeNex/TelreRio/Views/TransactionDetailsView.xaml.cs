/*
 * Code-behind for a compiled XAML content view that only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public sealed partial class TransactionDetailsView : ContentView
	{
		public TransactionDetailsView()
		{
			// Builds the paired XAML layout; named elements are unset until this runs.
			InitializeComponent();
		}
	}
}
