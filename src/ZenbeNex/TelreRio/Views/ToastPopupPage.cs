/*
 * Shows a popup whose binding context carries a message and status, then switches the page to the
 * visual state named after that status.
 */
namespace ZenbeNex.TelreRio.Views
{
    using global::Xamarin.Forms;
    using ZenbeNex.TelreRio.Controls;
    using ZenbeNex.TelreRio.Helpers;
    using ZenbeNex.TelreRio.ViewModels;
    
    public partial class ToastPopupPage : AppPopupPage
    {
        
        public ToastPopupPage(string message, StatusStates status)
        {
            this.InitializeComponent();
            this.BindingContext = new NotificationViewModel()
            {
                Message = message,
                Status = status,
            };
            // Runs after InitializeComponent so the page's markup is loaded first.
            this.ConfigureVisualState(status);
        }
        
        private void ConfigureVisualState(StatusStates status)
        {
            // The state name is the enum member's name, so a StatusStates member needs a matching
            // visual state for the look to change.
            VisualStateManager.GoToState(this, status.ToString());
        }
    }
}
