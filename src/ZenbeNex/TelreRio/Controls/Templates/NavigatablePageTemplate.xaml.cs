/*
 * Page control template: the menu button asks the navigation helper to show the flyout, and the
 * back button pops the top page off the main navigation stack.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.Controls.Templates
{
    public partial class NavigatablePageTemplate : ControlTemplate
    {
        public NavigatablePageTemplate()
        {
            // Loads the XAML, which is expected to hook up the two click handlers below.
            InitializeComponent();
        }

        private void MenuButton_Clicked(object sender, EventArgs e)
        {
            NavigationHelper.TryShowFlyout();
        }

        private async void BackButton_Clicked(object sender, EventArgs e)
        {
            await NavigationHelper.MainNavigation.PopAsync();
        }
    }
}
