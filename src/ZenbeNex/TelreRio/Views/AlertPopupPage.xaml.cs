/*
 * Shows an alert popup whose look follows a visual state named after its status; closing it pops
 * the popup, then awaits an optional callback, routing failures to the exception helper and hiding
 * the loading dialog.
 */
using System;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Extensions;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Views
{
    public partial class AlertPopupPage
    {
        readonly Func<Task> _onClosedCallback;
        public AlertPopupPage(string title, string message, StatusStates status, Func<Task> onClosedCallback, string closeButtonText)
        {
            InitializeComponent();
            _onClosedCallback = onClosedCallback;

            closeButton.Text = closeButtonText;
            BindingContext =
                new NotificationViewModel
                {
                    Title = title,
                    Message = message,
                    Status = status
                };
            ConfigureVisualState(status);
        }

        /// <summary>
        /// Returning true marks the back press as handled, so only the close button dismisses the
        /// popup.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;

        void ConfigureVisualState(StatusStates status)
        {
            // The state name is the enum member's name; a status with no same-named visual state
            // leaves the look unchanged.
            VisualStateManager.GoToState(this, status.ToString());
        }

        async void CloseButton_Clicked(object sender, EventArgs e)
        {
            await NavigationHelper.PopupNavigation.TryPopAsync<AlertPopupPage>();
            // With no callback the method returns here, so the loading dialog is not hidden on
            // that path.
            if (_onClosedCallback is null) return;
            try
            {
                await _onClosedCallback.Invoke();
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                // Runs whether the callback succeeds or throws.
                await NavigationHelper.HideLoadingDialog();
            }
        }
    }
}
