/*
 * Shows a popup bound to a new TransactionViewModel built from the one passed in. The initialize
 * command does no work, cleanup disposes the lazy host after base cleanup, and a button closes the
 * popup.
 */
using System;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Extensions;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    public sealed partial class TransactionDetailsPopupPage : AppPopupPage
    {
        public TransactionDetailsPopupPage(TransactionViewModel transactionViewModel)
        {
            InitializeComponent();
            // The binding goes on lazyHost, not the page, so only that host's content sees this
            // view model.
            lazyHost.BindingContext = new TransactionViewModel(transactionViewModel);
        }

        protected override void Cleanup()
        {
            base.Cleanup();

            if (lazyHost != null)
            {
                lazyHost.Dispose();
            }
        }

        protected override System.Threading.Tasks.Task ExecuteInitializeCommand()
        {
            // Returns at once, since the view model is already set in the constructor.
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Closes this popup type without blocking the UI thread.
            await NavigationHelper.PopupNavigation.TryPopAsync<TransactionDetailsPopupPage>(true);
        }
    }
}
