/*
 * Defines a page that hands the key "clubs" and two nulls to its AppContentPage base, then loads
 * its compiled XAML.
 */
using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClubsPage : AppContentPage
    {
		public ClubsPage() : base("clubs", null, null)
		{
			InitializeComponent();
		}
    }
}
