/*
 * Loads the member's clubs from the member service and shows them as one list, active memberships
 * first. Initialization starts in the constructor. A refresh comes from RefreshCommand, which any
 * listed club also triggers when its IsActivated changes. Both paths go through LoadData, which
 * filters, orders and rebuilds Items and moves the change subscription to the new club objects.
 * Profile navigation is guarded by IsBusy so that only one club page opens at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using MiriRo.ServiceClients;
using MiriRo.ServiceClients.Models;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class ClubsListViewModel : BaseViewModel
    {
        private bool _isRefreshing;
        private readonly IMemberServicesClient _memberServices = DependencyServiceHelper.MemberServicesClient;
        private readonly IClubServicesClient _clubServices = DependencyServiceHelper.ClubServicesClient;

        /// <summary>
        /// Rebuilt from scratch by LoadData on every load.
        /// </summary>
        public ObservableCollection<ClubViewModel> Items { get; } = new ObservableCollection<ClubViewModel>();
        public ObservableCollection<ClubViewModel> ActiveClubs { get; } = new ObservableCollection<ClubViewModel>();
        public ObservableCollection<ClubViewModel> InactiveClubs { get; } = new ObservableCollection<ClubViewModel>();

        public ClubsListViewModel()
        {
            InitializeCommand = new Command(async () => await ExecuteInitializeCommand());
            RefreshCommand = new Command(async () => await ExecuteRefreshCommand());
            ProfileNavigateCommand = new Command<ClubViewModel>(async x => await ExecuteProfileNavigateCommand(x));

            InitializeCommand.Execute(null);

            // Log event
            AnalyticsHelper.TrySendEvent("clubs", "open_page");
        }

        #region Initialize

        public Command InitializeCommand { get; }

        private async Task ExecuteInitializeCommand()
        {
            if (IsInitializing) return;
            IsInitializing = true;

            try
            {
                if (!ConnectivityHelper.HasInternetAccess)
                {
                    await ConnectivityHelper.ShowNoInternetAccessWarning();
                    return;
                }

                await LoadData();
            }
            catch (Exception e)
            {
                await ExceptionHelper.TryHandleAsync(e);
            }
            finally
            {
                IsInitializing = false;
            }
        }

        #endregion

        #region Refresh

        public Command RefreshCommand { get; }

        private async Task ExecuteRefreshCommand()
        {
            if (IsBusy) return;
            IsBusy = true;
            // IsRefreshing is raised for bindings and reset in finally whatever the outcome,
            // including the no-internet early return.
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

        #endregion

        #region ProfileNavigate

        public Command ProfileNavigateCommand { get; set; }

        private async Task ExecuteProfileNavigateCommand(ClubViewModel club)
        {
            // Don't navigate is the method is already running to prevent multiple modals be opened
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                // Passes the tapped ClubViewModel itself as the route parameter.
                await NavigationHelper.GoToRouteAsync("club_profile", club, null, null, false, AppNavigationPage.TransitionType.None);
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

        #endregion

        #region Properties

        public bool IsRefreshing { get => _isRefreshing; set => SetProperty(ref _isRefreshing, value); }
        public bool ShowActiveClubs => ActiveClubs.Count > 0;
        public bool ShowInactiveClubs => InactiveClubs.Count > 0;

        #endregion

        #region Helpers

        private async Task LoadData()
        {
            // Either list may be missing; a null list becomes an empty array so the union below
            // always has input.
            var clubs = await _memberServices.MemberClubsAsync(AuthenticationContext.CurrentMember.Id);
            var memberClubs = clubs?.membershipClubs ?? Array.Empty<ClubModel>();
            var eligibleClubs = clubs?.otherClubs ?? Array.Empty<ClubModel>();

            // Union followed by Distinct keeps the first club per clubId, so a club present in
            // both lists is taken from membershipClubs. Only eligible clubs with the filter type
            // id and filter status id remain.
            var clubModels = memberClubs
                .Union(eligibleClubs)
                .Distinct(new ClubModelEqualityComparer())
                .Where(x => x.eligible == true)
                .Where(x => x.clubBasicData?.clubType?.clubTypeId == ClubsHelper.FILTER_CLUB_TYPE_ID)
                .Where(x => x.clubBasicData?.status?.statusId == ClubsHelper.FILTER_CLUB_STATUS_ID)
                .ToArray();

            // Handlers come off the old objects before Clear, so discarded clubs no longer trigger
            // refreshes.
            foreach (var club in Items) club.PropertyChanged -= Club_PropertyChanged;
            Items.Clear();
            // Active memberships come first, then all others, each in their original order;
            // statuses [other, Active, other] become [Active, other, other]. The two filters are
            // complementary, so each club appears once.
            foreach (var clubModel in clubModels.Where(x => x.status?.statusId == (int)MemberClubStatuses.Active).Union(clubModels.Where(x => x.status?.statusId != (int)MemberClubStatuses.Active)).ToArray())
            {
                var club = ClubsHelper.PrepareClubViewModel(clubModel);
                club.PropertyChanged += Club_PropertyChanged;
                Items.Add(club);
            }
        }

        #endregion

        #region Event handlers

        private void Club_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ClubViewModel.IsActivated))
            {
                // Reloads the whole list; if a refresh is already running, the IsBusy guard drops
                // this one.
                RefreshCommand.Execute(null);
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                foreach (var club in Items) club.PropertyChanged -= Club_PropertyChanged;
            }
        }
    }

    /// <summary>
    /// Treats clubs as equal by clubBasicData.clubId. Models without basic data compare equal to
    /// each other and hash to 0.
    /// </summary>
    public class ClubModelEqualityComparer : IEqualityComparer<ClubModel>
    {
        public bool Equals(ClubModel x, ClubModel y) => x?.clubBasicData?.clubId == y?.clubBasicData?.clubId;

        public int GetHashCode(ClubModel obj) => obj?.clubBasicData?.clubId ?? default;
    }
}
