/*
 * Loads the current member's clubs of one category from the member service and filters them into
 * the prize games the member may join. If exactly one game remains, or the current page's route
 * parameter names one of them, that game's profile page opens in place of the list; otherwise the
 * list is rebuilt. The constructor creates the commands and starts InitializeCommand at once, and
 * RefreshCommand reruns the same load. Every listed game is subscribed to, so a change of its
 * IsActivated triggers a refresh, and these subscriptions are removed before a reload and on
 * dispose.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using Xamarin.Forms;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using MiriRo.ServiceClients;
using MiriRo.ServiceClients.Models;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class PrizeGamesListViewModel : BaseViewModel
    {
        /// <summary>
        /// Category id passed to MemberClubsAsync so the service returns only the clubs loaded by
        /// this view model.
        /// </summary>
        const int CLUB_CATEGORY_ID = 14;
        private bool _isRefreshing;
        /// <summary>
        /// The client is read from DependencyServiceHelper once, when the view model is created,
        /// and reused for every load.
        /// </summary>
        private readonly IMemberServicesClient _memberServices = DependencyServiceHelper.MemberServicesClient;

        public ObservableCollection<PrizeGameViewModel> Items { get; } = new ObservableCollection<PrizeGameViewModel>();

        // Constructor

        public PrizeGamesListViewModel()
        {
            // INITIALIZE
            this.InitializeCommand = new Command(async () => await this.ExecuteInitializeCommand());
            this.RefreshCommand = new Command(async () => await this.ExecuteRefreshCommand());
            this.ProfileNavigateCommand = new Command<PrizeGameViewModel>(async (x) => await this.ExecuteProfileNavigateCommand(x));
            // Loading starts from the constructor; Execute does not wait for the async lambda, so
            // the constructor returns before the data arrives.
            this.InitializeCommand.Execute(null);

            AnalyticsHelper.TrySendEvent("prize_game_list", "open_page");
        }

        // INITIALIZE

        public Command InitializeCommand { get; }

        private async Task ExecuteInitializeCommand()
        {
            // Blocks only a second concurrent initialization; it uses IsInitializing rather than
            // IsBusy, so it neither waits for nor blocks refresh or navigation.
            if (this.IsInitializing)
            {
                return;
            }
            this.IsInitializing = true;

            try
            {
                // Without connectivity a warning is shown and nothing is loaded; the finally block
                // still clears IsInitializing on this early return.
                if (!ConnectivityHelper.HasInternetAccess)
                {
                    await ConnectivityHelper.ShowNoInternetAccessWarning();
                    return;
                }
                await this.LoadData();
            }
            catch (Exception e)
            {
                // Errors from loading or navigation inside LoadData go to ExceptionHelper instead
                // of escaping the command's async lambda.
                await ExceptionHelper.TryHandleAsync(e);
            }
            finally
            {
                this.IsInitializing = false;
            }
        }

        // REFRESH

        public Command RefreshCommand { get; }

        private async Task ExecuteRefreshCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            // IsRefreshing is raised together with IsBusy and cleared in finally, so both return
            // to false on every exit path, including the no-connection return and an exception.
            IsRefreshing = true;

            try
            {
                if (!ConnectivityHelper.HasInternetAccess)
                {
                    await ConnectivityHelper.ShowNoInternetAccessWarning();
                    return;
                }
                await this.LoadData();
            }
            catch (Exception e)
            {
                await ExceptionHelper.TryHandleAsync(e);
            }
            finally
            {
                IsBusy = false;
                IsRefreshing = false;
            }
        }

        // NAVIGATE

        public Command ProfileNavigateCommand { get; set; }

        private async Task ExecuteProfileNavigateCommand(PrizeGameViewModel prizeGame)
        {
            // While a refresh holds IsBusy, tapping a game does nothing rather than queueing a
            // second navigation.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // The selected view model itself is passed as the route parameter of the profile
                // page.
                await NavigationHelper.GoToRouteAsync(RoutesHelper.ROUTE_PRIZE_GAME_PROFILE, prizeGame, transition: AppNavigationPage.TransitionType.None);
            }
            catch (Exception e)
            {
                await ExceptionHelper.TryHandleAsync(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        // PROPERTIES

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => this.SetProperty(ref _isRefreshing, value);
        }

        // EVENT HANDLERS

        private async Task LoadData()
        {
            // Donestettyük a klubtagságokat lekérdezzük
            var response = await this._memberServices.MemberClubsAsync(AuthenticationContext.CurrentMember.Id, CLUB_CATEGORY_ID);

            // Club-ok listája
            var clubs = (response?.membershipClubs ?? new ClubModel[0]).Union(response?.otherClubs ?? new ClubModel[0]).Distinct(new PrizeGameModelEqualityComparer())
                .Where(x => x.eligible == true)
                .Where(x => x.clubBasicData?.clubType?.clubTypeId == ClubsHelper.FILTER_CLUB_TYPE_ID)
                .Where(x => x.clubBasicData?.status?.statusId == ClubsHelper.FILTER_CLUB_STATUS_ID);
            // Puts clubs whose membership status is Active first and all others after them; the
            // two parts are disjoint, so Union loses nothing. For example, filtered clubs A
            // (inactive) and B (active) come out as B, A.
            var allowedClubs = clubs.Where(x => x.status?.statusId == (int)MemberClubStatuses.Active).Union(clubs.Where(x => x.status?.statusId != (int)MemberClubStatuses.Active));

            // Handlers are detached from the existing items first; only the list branch below
            // attaches handlers again, and only to the items it creates.
            foreach (var viewModel in this.Items)
            {
                viewModel.PropertyChanged -= this.PrizeGame_PropertyChanged;
            }

            // Materialized once, so Length, Any and First below do not re-run the service result's
            // filter chain.
            var allowedToParticipate = allowedClubs.ToArray();

            // Ha csak egy nyereményjáték vehető igénybe, akkor a részletező nézetre navigálunk
            if (allowedToParticipate.Length == 1)
            {
                // Megjegyezzük a jelenlegi nézetet
                Page listPage = NavigationHelper.MainNavigation.NavigationStack.Last();
                var prizeGame = ClubsHelper.PreparePrizeGameViewModel(allowedToParticipate.First());
                // The route is opened directly, so the IsBusy flag held by a refresh does not
                // skip the navigation.
                await NavigationHelper.GoToRouteAsync(RoutesHelper.ROUTE_PRIZE_GAME_PROFILE, prizeGame, transition: AppNavigationPage.TransitionType.None);
                // Removing the captured list page after the push leaves the profile in the list's
                // place, so going back skips the list.
                NavigationHelper.MainNavigation.RemovePage(listPage);
            }
            else
            {
                Page currentPage = NavigationHelper.MainNavigation.NavigationStack.Last();
                // Opens a game directly when the current page carries a route parameter that
                // parses as the clubId of an allowed club. For example, RouteParameter "27" with
                // an allowed club whose clubId is 27 opens that club's profile and removes the
                // current page.
                if (currentPage is IRoutablePage routablePage
                    && int.TryParse(routablePage.RouteParameter?.ToString(), out int clubId)
                    && allowedToParticipate.Any(x => x.clubBasicData?.clubId == clubId))
                {
                    var prizeGame = ClubsHelper.PreparePrizeGameViewModel(allowedToParticipate.First(x => x.clubBasicData?.clubId == clubId));
                    await NavigationHelper.GoToRouteAsync(RoutesHelper.ROUTE_PRIZE_GAME_PROFILE, prizeGame, transition: AppNavigationPage.TransitionType.None);
                    NavigationHelper.MainNavigation.RemovePage(currentPage);
                }
                else
                {
                    // Töröljük a jelenlegi nyereményeket a listából
                    this.Items.Clear();

                    // Feltöltjük újra a listát
                    foreach (var club in allowedToParticipate)
                    {
                        var viewModel = ClubsHelper.PreparePrizeGameViewModel(club);
                        // The subscription lets an activation change on this game trigger
                        // RefreshCommand through PrizeGame_PropertyChanged.
                        viewModel.PropertyChanged += this.PrizeGame_PropertyChanged;
                        Items.Add(viewModel);
                    }
                }
            }
        }

        void PrizeGame_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PrizeGameViewModel.IsActivated))
            {
                // If a refresh is already running, its IsBusy check makes this call return without
                // loading again.
                this.RefreshCommand.Execute(null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Handlers are removed only on a managed dispose, so the items no longer hold a
            // reference back to this view model.
            if (disposing)
            {
                foreach (var prizeGame in Items)
                {
                    prizeGame.PropertyChanged -= this.PrizeGame_PropertyChanged;
                }
            }
        }
    }

    /// <summary>
    /// Treats two clubs as equal when their clubId matches; this is how Distinct in LoadData drops
    /// a club found in both membershipClubs and otherClubs, keeping the first.
    /// </summary>
    public class PrizeGameModelEqualityComparer : IEqualityComparer<ClubModel>
    {
        public bool Equals(ClubModel x, ClubModel y)
        {
            // A null club or one without basic data has a null id, so two such clubs compare equal
            // to each other.
            return x?.clubBasicData?.clubId == y?.clubBasicData?.clubId;
        }

        public int GetHashCode(ClubModel obj)
        {
            // The hash is the clubId, or 0 when it is missing, which stays consistent with Equals
            // because equal ids give equal hashes.
            return obj?.clubBasicData?.clubId ?? 0;
        }
    }
}
