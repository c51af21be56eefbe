/*
 * Passes "communication" to the base page and only loads the XAML layout. No binding context or
 * event handlers are set here.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Services;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunicationPage : AppContentPage
    {
        public CommunicationPage()
            : base("communication")
        {
            InitializeComponent();
        }

    }
}
