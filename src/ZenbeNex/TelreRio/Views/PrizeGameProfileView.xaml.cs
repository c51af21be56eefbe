/*
 * Xamarin.Forms content view with no logic of its own; its controls come from XAML compiled at
 * build time.
 */
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PrizeGameProfileView : Controls.AppContentView
    {
		public PrizeGameProfileView()
		{
			// Builds the XAML-declared controls; named elements stay null until this runs.
			InitializeComponent();
        }
	}
}
