/*
 * Code-behind for a compiled-XAML view based on AppContentView, with no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenbeNex.TelreRio.Controls;

namespace ZenbeNex.TelreRio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ClubDeactivationView : AppContentView
	{
		public ClubDeactivationView ()
		{
			// Builds the controls declared in the paired XAML; without this call the view shows
			// none of them.
			InitializeComponent();
		}
	}
}
