/*
 * Shows a popup with a message and a status, sets the popup's visual state from that status, and
 * closes it when its close button is clicked.
 */
using System;
using Xamarin.Forms;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Extensions;

namespace ZenbeNex.TelreRio.Views
{
    public partial class SimplePopupPage : AppPopupPage
    {
        public SimplePopupPage(string message, StatusStates status)
        {
            InitializeComponent();
            BindingContext = new NotificationViewModel
            {
                Message = message,
                Status = status
            };
            ConfigureVisualState(status);
        }

        void ConfigureVisualState(StatusStates status)
        {
            // The state name is the enum member's name, so the XAML needs a visual state with that
            // exact name for the status to change the look.
            VisualStateManager.GoToState(this, status.ToString());
        }

        async void CloseButton_Clicked(object sender, EventArgs e)
        {
            await NavigationHelper.PopupNavigation.TryPopAsync<SimplePopupPage>(true);
        }
    }
}
