/*
 * Builds the home screen's child view models (member card, account balance, offer types, banner)
 * from the codebook, members and offers stores, and keeps them current. The constructor starts the
 * initial load through InitializeCommand. It then subscribes to three store messages. Their
 * handlers push fresh store data into child view models that already exist. InitializeData is
 * shared by the initial load and the refresh command, and only the refresh path passes
 * forceRefresh true to the stores. Dispose must remove the same three subscriptions, with
 * identical sender types and message names, so a disposed instance stops receiving updates.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Stores;
using Xamarin.Essentials;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class HomeViewModel : BaseViewModel
    {
        public HomeViewModel()
        {
            // Both commands wrap async methods that route their exceptions to ExceptionHelper
            // instead of letting them reach the command.
            InitializeCommand = new Command(async () => await ExecuteInitializeCommand());
            RefreshCommand = new Command(async () => await ExecuteRefreshCommand());

            // The initial load starts before the subscriptions below are made and is not awaited,
            // so the constructor returns while data may still be loading.
            InitializeCommand.Execute(null);

            MessagingCenter.Subscribe<MembersStore>(this, "MESSAGE_ACCOUNT_BALANCE_UPDATED", OnAccountBalanceUpdated);
            MessagingCenter.Subscribe<OffersStore>(this, "offers_basicdata_updated", OnOffersBasicDataUpdated);
            MessagingCenter.Subscribe<CodebookStore>(this, "MESSAGE_CODEBOOK_UPDATED", OnCodebookUpdated);
        }

        #region Properties

        /// <summary>
        /// Set only while ExecuteRefreshCommand runs, so a second refresh cannot start until the
        /// first one has finished.
        /// </summary>
        bool _isRefreshing;
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }

        MemberCardViewModel _memberCard;
        public MemberCardViewModel MemberCard
        {
            get { return _memberCard; }
            set { SetProperty(ref _memberCard, value); }
        }

        AccountBalanceHomeViewModel _accountBalance;
        public AccountBalanceHomeViewModel AccountBalance
        {
            get { return _accountBalance; }
            set { SetProperty(ref _accountBalance, value); }
        }

        BannerHomeViewModel _banner;
        public BannerHomeViewModel Banner
        {
            get { return _banner; }
            set { SetProperty(ref _banner, value); }
        }

        OfferTypesViewModel _offerTypes;
        public OfferTypesViewModel OfferTypes
        {
            get { return _offerTypes; }
            set { SetProperty(ref _offerTypes, value); }
        }

        #endregion

        #region Commands
        /// <summary>
        /// Store singletons from which all data on this screen is read.
        /// </summary>
        readonly CodebookStore _codebookStore = CodebookStore.Instance;
        readonly MembersStore _membersStore = MembersStore.Instance;
        readonly OffersStore _offersStore = OffersStore.Instance;

        #region Initialize command

        Command InitializeCommand { get; }
        async Task ExecuteInitializeCommand()
        {
            // A second initial load while busy is dropped, not queued.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                await InitializeData(false);
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        #region Refresh command

        public Command RefreshCommand { get; set; }
        async Task ExecuteRefreshCommand()
        {
            // Refresh is refused while IsBusy is set, and also while an earlier refresh is still
            // running.
            if (IsBusy)
            {
                return;
            }
            if (IsRefreshing)
            {
                return;
            }

            IsRefreshing = true;
            try
            {
                // Data is reloaded before NaggingHelper.AcquirePass is called; if the reload
                // throws, AcquirePass is skipped.
                await InitializeData(true);
                await NaggingHelper.AcquirePass(true);
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        #endregion

        #endregion

        #region Messages

        /// <summary>
        /// Loads home data in a fixed order: member basic data (refresh only), card, partner codes
        /// and balance, offer basic data, the offers collection reset (refresh only), banner, then
        /// the new-item check. forceRefresh is passed on to the store calls. Child view models are
        /// created only while still null, so on a later call an existing AccountBalance or
        /// OfferTypes keeps its data; new data reaches them only through UpdateAccountBalance and
        /// UpdateOfferTypes.
        /// </summary>
        async Task InitializeData(bool forceRefresh = false)
        {
            if (forceRefresh)
            {
                // Runs first on refresh, so member data is reloaded before the other data is
                // fetched.
                await AuthenticationContext.LoadMemberBasicData();
            }

            if (MemberCard == null)
            {
                MemberCard = new MemberCardViewModel();
            }
            // Partner codes are fetched on every call but used only when AccountBalance is first
            // created.
            var partnerCodes = await _codebookStore.GetPartnerCodes();

            var accountBalance = await _membersStore.GetAccountBalance(forceRefresh);
            if (AccountBalance == null)
            {
                AccountBalance = new AccountBalanceHomeViewModel(accountBalance, partnerCodes);
            }

            var basicData = await _offersStore.GetBasicData(forceRefresh);
            if (OfferTypes == null)
            {
                OfferTypes = new OfferTypesViewModel(basicData);
            }

            if (forceRefresh)
            {
                // On refresh, the shared offers collection is reset after the offer data is
                // reloaded and before the banner is updated.
                OffersCollectionViewModel.ResetCollection();
            }
            await UpdateBanner(forceRefresh);
            await NewItemsHelper.CheckForNewItems();
        }

        /// <summary>
        /// Does nothing until InitializeData has created AccountBalance. Errors are handled here
        /// because the caller is an async void handler, where an escaping exception could not be
        /// caught by anyone.
        /// </summary>
        async Task UpdateAccountBalance()
        {
            try
            {
                if (AccountBalance != null)
                {
                    var accountBalance = await _membersStore.GetAccountBalance(false);
                    AccountBalance.UpdateBalanceData(accountBalance);
                }
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
        }

        async Task UpdateOfferTypes()
        {
            try
            {
                if (OfferTypes != null)
                {
                    var basicData = await _offersStore.GetBasicData(false);
                    OfferTypes?.UpdateOfferTypes(basicData);
                }
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
        }

        /// <summary>
        /// Creates Banner on first use, then replaces its content every time; it is called by
        /// InitializeData and by the codebook message.
        /// </summary>
        async Task UpdateBanner(bool forceRefresh)
        {
            try
            {
                if (Banner == null)
                {
                    Banner = new BannerHomeViewModel();
                }

                var banner = await _codebookStore.GetHomeBanner(forceRefresh);
                Banner.UpdateBanner(banner);
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
        }


        #endregion

        #region Message receivers

        /// <summary>
        /// The handlers are async void because MessagingCenter callbacks return void; each awaited
        /// Update method catches its own errors.
        /// </summary>
        async void OnAccountBalanceUpdated(MembersStore sender)
        {
            await UpdateAccountBalance();
        }

        async void OnOffersBasicDataUpdated(OffersStore sender)
        {
            await UpdateOfferTypes();
        }

        async void OnCodebookUpdated(CodebookStore sender)
        {
            await UpdateBanner(false);
        }

        #endregion

        #region IDispose implementations

        /// <summary>
        /// Subscriptions are removed only on explicit disposal, after the base has run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                MessagingCenter.Unsubscribe<MembersStore>(this, "MESSAGE_ACCOUNT_BALANCE_UPDATED");
                MessagingCenter.Unsubscribe<OffersStore>(this, "offers_basicdata_updated");
                MessagingCenter.Unsubscribe<CodebookStore>(this, "MESSAGE_CODEBOOK_UPDATED");
            }
        }

        #endregion
    }
}
