/*
 * Code-behind for a content view whose XAML is compiled at build time; its constructor only loads
 * that markup.
 */
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Extensions;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Services;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DonationsListView : AppContentView
    {
        public DonationsListView()
        {
            // Builds the elements declared in the XAML; without this call the view would show
            // nothing.
            InitializeComponent();
        }
    }
}
