/*
 * Code-behind for the main menu page, which clears its control template, loads its XAML layout and
 * exposes Initialize to run InitializeCommand.
 */
using Xamarin.Forms;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.Views
{
    public sealed partial class MainMenuPage : AppContentPage
    {
        public MainMenuPage()
        {
            // Cleared before InitializeComponent, so the page renders its XAML content without a
            // wrapping template.
            ControlTemplate = null;

            InitializeComponent();
        }

        protected override void OnAppearing()
        {

        }

        public void Initialize()
        {
            InitializeCommand.Execute(null);
        }
    }
}
