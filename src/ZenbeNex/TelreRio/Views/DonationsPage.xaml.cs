/*
 * Builds the donations page with a fixed title and content wrapped in a LazyView of
 * DonationsListView, configured with a resource colour and the connectivity flag.
 */
using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class DonationsPage : Controls.AppContentPage
    {
        public DonationsPage() : base("donations", null, null)
        {
            Title = "Donacije";

            // The lookup throws if "StandardBorderColor" is missing from application resources,
            // and the cast fails unless that entry holds a Color.
            Content = new LazyView<DonationsListView>()
            {
                IndicatorColor = (Color)Application.Current.Resources["StandardBorderColor"],
                RequireInternetConnectivity = true
            };
        }
    }
}
