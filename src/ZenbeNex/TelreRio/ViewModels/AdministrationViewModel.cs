/*
 * Loads the administration menu and the test-mode switch. Construction starts InitializeCommand,
 * which reads the configuration parameters, sets the eligibility and test-mode flags and fills
 * Items from the menu store. The constructor returns before this load finishes. The test mode is
 * stored as a per-member preference, and every assignment of IsTestMode writes that preference and
 * resets the offers store.
 */
using MiriRo.ServiceClients;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Models;
using ZenbeNex.TelreRio.Stores;
using ZenbeNex.TelreRio.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    class AdministrationViewModel : BaseViewModel
    {
        private bool _isEligibleForTest;
        private bool _isTestMode;

        private readonly MenuItemsStore _menuItemsStore = MenuItemsStore.Instance;
        private readonly IConfigServicesClient _configServices = DependencyServiceHelper.ConfigServicesClient;

        public ObservableCollection<MenuItemViewModel> Items { get; } = new ObservableCollection<MenuItemViewModel>();

        public AdministrationViewModel()
        {
            InitializeCommand = new Command(async () => await ExecuteInitializeCommand());
            ItemNavigateCommand = new Command<MenuItemViewModel>(async (x) => await ExecuteItemNavigateCommand(x));

            // Fire-and-forget: any failure during loading is passed to ExceptionHelper inside
            // ExecuteInitializeCommand.
            InitializeCommand.Execute(null);

            AnalyticsHelper.TrySendEvent("profile_administration", "open_page");
        }

        public bool IsEligibleForTest
        {
            get => _isEligibleForTest;
            set => SetProperty(ref _isEligibleForTest, value);
        }

        public bool IsTestMode
        {
            get => _isTestMode;
            set
            {
                // The preference write and the offers reset run on every assignment, even when the
                // value does not change.
                SetProperty(ref _isTestMode, value);
                Preferences.Set($"test_mode_m{AuthenticationContext.ApiMemberId}", value);
                OffersStore.Instance.ResetOffers();
            }
        }

        public Command InitializeCommand { get; set; }

        //Tasks
        private async Task ExecuteInitializeCommand()
        {
            try
            {
                var allConfigurationParameters = await _configServices.GetConfigurationParameters();
                // A null parameter list or a missing "eligibleForTest" key yields null, which
                // counts as not eligible.
                var isEligibleForTest = allConfigurationParameters?.FirstOrDefault(x => x.key == "eligibleForTest")?.value;

                // Only the exact lowercase string "true" enables eligibility.
                IsEligibleForTest = isEligibleForTest == "true";
                // The assignment goes through the setter. For a member who is not eligible, it
                // overwrites the stored preference with false and resets the offers.
                IsTestMode = IsEligibleForTest && Preferences.Get($"test_mode_m{AuthenticationContext.ApiMemberId}", false);

                var items = _menuItemsStore.GetAdministrationItems();
                // Builds the complete list before touching Items, so an exception from the store
                // leaves the previous items in place.
                var itemViewModels = new List<MenuItemViewModel>();
                foreach (var item in items)
                {
                    itemViewModels.Add(new MenuItemViewModel(item));
                }

                Items.Clear();
                foreach (var item in itemViewModels)
                {
                    Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
        }

        public Command ItemNavigateCommand { get; set; }

        /// <summary>
        /// Uses IsBusy as a re-entry guard. Items that are not Routable are ignored without any
        /// feedback.
        /// </summary>
        private async Task ExecuteItemNavigateCommand(MenuItemViewModel item)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                if (item.ItemType == MenuItemType.Routable)
                {
                    await NavigationHelper.GoToRouteAsync(item.RouteName, item.RouteParameter, transition: AppNavigationPage.TransitionType.None);
                }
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
    }
}
