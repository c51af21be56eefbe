/*
 * Code-behind for a view compiled from XAML and derived from AppContentView; its only behaviour is
 * building its markup-declared content when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZenbeNex.TelreRio.Controls;
using Xamarin.Essentials;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunicationChannelsView : AppContentView
    {
        public CommunicationChannelsView()
        {
            // Builds the elements declared in the paired XAML; without this call the view shows
            // none of its markup content.
            InitializeComponent();
        }
    }
}
