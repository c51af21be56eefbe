/*
 * Lists the partners the member can donate to, each with its running total, plus the sum over all
 * of them. Initialization loads the partner code table first and then the partner actions, while a
 * refresh reloads only the actions. When exactly one action comes back, the list page is replaced
 * by that partner's donation page instead of filling Items. The view model listens for
 * MESSAGE_DONATION_SENT to re-sum the totals and stops listening on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Models;
using ZenbeNex.TelreRio.Stores;
using Xamarin.Forms;
using MiriRo.ServiceClients;
using MiriRo.ServiceClients.Models;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class DonationsListViewModel : BaseViewModel
    {
        /// <summary>
        /// Null until initialization loads it; CreateDonationViewModel then falls back to the
        /// action's own name and image.
        /// </summary>
        private IDictionary<Int32, PartnerCode> _partnerCodes;
        private readonly CodebookStore _codebookStore = CodebookStore.Instance;

        private Boolean _isRefreshing;
        private Decimal _totalAmount;
        private String _totalAmountCurrency;

        private readonly ICodeServicesClient _codeServices = DependencyServiceHelper.CodeServicesClient;

        public ObservableCollection<DonationItemViewModel> Items { get; } = new ObservableCollection<DonationItemViewModel>();

        public DonationsListViewModel()
        {
            InitializeCommand = new Command(async () => await ExecuteInitializeCommand());
            RefreshCommand = new Command(async () => await ExecuteRefreshCommand());
            DonationNavigateCommand = new Command<DonationItemViewModel>(async x => await ExecuteDonationNavigateCommand(x));

            // Started without awaiting and guarded by IsInitializing, which is separate from
            // IsBusy, so a refresh or navigation can still run meanwhile.
            InitializeCommand.Execute(null);

            MessagingCenter.Subscribe<DonationViewModel>(this, DonationViewModel.MESSAGE_DONATION_SENT, OnDonationSent);

            AnalyticsHelper.TrySendEvent("donations", "open_page");
        }

        #region InitializeCommand

        public Command InitializeCommand { get; }

        private async Task ExecuteInitializeCommand()
        {
            if (IsInitializing)
                return;

            IsInitializing = true;

            try
            {
                if (!ConnectivityHelper.HasInternetAccess)
                {
                    await ConnectivityHelper.ShowNoInternetAccessWarning();
                    return;
                }

                _partnerCodes = await this._codebookStore.GetPartnerCodes();

                await LoadData();
            }
            catch (Exception exception)
            {
                await ExceptionHelper.TryHandleAsync(exception);
            }
            finally
            {
                IsInitializing = false;
            }
        }

        #endregion

        #region RefreshCommand

        public Command RefreshCommand { get; }

        private async Task ExecuteRefreshCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            IsRefreshing = true;

            try
            {
                if (!ConnectivityHelper.HasInternetAccess)
                {
                    await ConnectivityHelper.ShowNoInternetAccessWarning();
                    return;
                }

                await LoadData();
            }
            catch (Exception exception)
            {
                await ExceptionHelper.TryHandleAsync(exception);
            }
            finally
            {
                IsBusy = false;
                IsRefreshing = false;
            }
        }

        #endregion

        #region DonationNavigateCommand

        public Command DonationNavigateCommand { get; }

        private async Task ExecuteDonationNavigateCommand(DonationItemViewModel donation)
        {
            // Drops a second tap while a navigation is still in progress.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                await NavigationHelper.GoToRouteAsync("donation", donation);
            }
            catch (Exception exception)
            {
                await ExceptionHelper.TryHandleAsync(exception);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        #region Properties

        public Boolean IsRefreshing
        {
            get { return this._isRefreshing; }
            set { this.SetProperty(ref this._isRefreshing, value); }
        }

        public Decimal TotalAmount
        {
            get { return this._totalAmount; }
            set { this.SetProperty(ref this._totalAmount, value); }
        }

        public String TotalAmountCurrency
        {
            get { return this._totalAmountCurrency; }
            set { this.SetProperty(ref this._totalAmountCurrency, value); }
        }

        #endregion

        #region Private methods

        private async Task LoadData()
        {
            var partnerActions = await this._codeServices.GetPartnerActions();

            // ako je samo jedna doniracija, prebaci se na detaljni prikaz
            if (partnerActions != null && partnerActions.Count() == 1)
            {
                // Taken before navigating so that the page removed afterwards is the list itself,
                // not the donation page just pushed.
                var currentPage = NavigationHelper.MainNavigation.NavigationStack.Last();
                var donation = CreateDonationViewModel(partnerActions.First());

                // Awaited directly rather than through the command so that the removal below waits
                // for the navigation. A failed navigation throws here, so the removal is skipped.
                await NavigationHelper.GoToRouteAsync("donation", donation);

                NavigationHelper.MainNavigation.RemovePage(currentPage);
            }
            else
            {
                // Cleared first so that a refresh replaces the items instead of appending to them.
                Items.Clear();

                foreach (var item in partnerActions)
                {
                    Items.Add(CreateDonationViewModel(item));
                }

                UpdateTotalAmount();
            }

        }

        /// <summary>
        /// Example: items of 10 and 5.5 give 15.5, in the first item's currency. With no items the
        /// total becomes 0 and the currency keeps its previous value.
        /// </summary>
        private void UpdateTotalAmount()
        {
            this.TotalAmount = Items.Sum(x => x.Amount);

            if (Items.Count > 0)
            {
                this.TotalAmountCurrency = Items.First().AmountCurrency;
            }
        }

        private DonationItemViewModel CreateDonationViewModel(PartnerActionModel model)
        {
            if (model == null)
                throw new ArgumentNullException("model cannot be null");

            var title = model.name;
            var imageUrl = model.partner?.image;

            // A missing partner gives id 0, which is then looked up like any other id.
            var partnerId = model.partner?.partnerId ?? 0;

            // A code table entry overrides the title and image. Leading slashes are trimmed from
            // its icon path before the fixed base address is prepended, so "/icons/a.png" and
            // "icons/a.png" yield the same address.
            if (this._partnerCodes != null && this._partnerCodes.TryGetValue(partnerId, out var partnerCode))
            {
                title = partnerCode.Name;
                imageUrl = "https://www.miriro.example/" + partnerCode.IconUrl?.TrimStart('/');
            }

            return new DonationItemViewModel
            {
                PartnerId = model.partner?.partnerId ?? 0,
                Title = title,
                ShortDescription = model.shortDescription,
                Description = model.description,
                ImageUrl = imageUrl,
                Amount = model.amount ?? 0m,
                AmountCurrency = model.currencyCode,
            };
        }

        /// <summary>
        /// Re-sums the Amount of the items already held, without reloading them; a total changes
        /// only if an item's Amount was changed elsewhere.
        /// </summary>
        private void OnDonationSent(DonationViewModel sender)
        {
            this.UpdateTotalAmount();
        }

        #endregion

        protected override void Dispose(Boolean disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Unsubscribes so that a disposed instance no longer receives the message.
                MessagingCenter.Unsubscribe<DonationViewModel>(this, DonationViewModel.MESSAGE_DONATION_SENT);
            }
        }
    }
}
