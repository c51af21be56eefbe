/*
 * Shows the saved sign-in history in a popup and reports the chosen entry to subscribers by
 * message before closing.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Models;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class SignInHistoryViewModel : BaseViewModel
    {
        public SignInHistoryItemModel SelectedItem { get; private set; }

        /// <summary>
        /// A copy of the history taken when the view model is created, so later changes to the
        /// history do not appear.
        /// </summary>
        public ObservableCollection<SignInHistoryItemModel> Items { get; } = new ObservableCollection<SignInHistoryItemModel>(AuthenticationContext.GetSignInHistory());

        public SignInHistoryViewModel()
        {
            SelectItemCommand = new Command<SignInHistoryItemModel>(async x => await ExecuteSelectItemCommand(x));
        }

        #region SelectItemCommand

        public Command SelectItemCommand { get; }

        private async Task ExecuteSelectItemCommand(SignInHistoryItemModel item)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // SelectedItem is set before the message is sent because subscribers read it from
                // the sender.
                this.SelectedItem = item;
                MessagingCenter.Send(this, "SIGN_IN_HISTORY_ITEM_SELECTED");
                await NavigationHelper.PopupNavigation.PopAsync(true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion
    }
}
