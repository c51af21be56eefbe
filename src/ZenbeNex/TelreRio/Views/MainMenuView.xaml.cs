/*
 * Code-behind for the main menu view: it builds the XAML content, then fills a label with the
 * app's version and build number.
 */
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Services;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuView : AppContentView
    {
        public MainMenuView() 
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates versionLabel; version "1.2" with
            // build "34" shows "1.2.34".
            versionLabel.Text = VersionTracking.CurrentVersion + "." + VersionTracking.CurrentBuild;
        }
    }
}
