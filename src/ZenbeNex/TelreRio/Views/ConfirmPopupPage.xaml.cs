/*
 * Shows a confirmation popup with a title and message and passes the user's choice to an optional
 * async callback. Each button first pops the popup, then awaits the callback with true for confirm
 * or false for cancel. Exceptions from the callback go to TryHandleAsync, and the loading dialog
 * is then hidden.
 */
using System;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Extensions;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConfirmPopupPage : Controls.AppPopupPage
	{
        /// <summary>
        /// May be null, in which case either button only closes the popup.
        /// </summary>
        private readonly Func<bool, Task> _onClosedCallback;

        public ConfirmPopupPage(string title, string message, Func<bool, Task> onClosedCallback, string confirmButtonText, string cancelButtonText)
        {
            InitializeComponent();

            _onClosedCallback = onClosedCallback;

            confirmButton.Text = confirmButtonText;
            cancelButton.Text = cancelButtonText;

            BindingContext = new NotificationViewModel
            {
                Title = title,
                Message = message
            };
        }

        /// <summary>
        /// Returning true swallows the back button, so the popup closes only through its two
        /// buttons.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;

        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            // The popup is removed before the callback runs, so the callback never sees it on
            // screen.
            await NavigationHelper.PopupNavigation.TryPopAsync<ConfirmPopupPage>();

            if (_onClosedCallback == null)
                return;

            try
            {
                await _onClosedCallback(false);
            }
            catch (Exception ex)
            {
                await ex.TryHandleAsync();
            }
            finally
            {
                // Runs even when the callback throws, but is skipped entirely when no callback was
                // given.
                await NavigationHelper.HideLoadingDialog();
            }
        }

        private async void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            await NavigationHelper.PopupNavigation.TryPopAsync<ConfirmPopupPage>();

            if (_onClosedCallback == null)
                return;

            try
            {
                await _onClosedCallback(true);
            }
            catch (Exception ex)
            {
                await ex.TryHandleAsync();
            }
            finally
            {
                await NavigationHelper.HideLoadingDialog();
            }
        }
    }
}
