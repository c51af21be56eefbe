/*
 * Hosts a master-detail shell whose detail wraps a tabbed page in a navigation page. The menu
 * swipe gesture is allowed only at the navigation root. Back presses first close the menu, then
 * return to the first tab. OnAppearing wraps the detail before hooking Pushed/Popped, and
 * OnDisappearing unhooks them. Appearance and store messages both refresh a menu-button indicator
 * on each tab page.
 */
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Extensions;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Models;
using ZenbeNex.TelreRio.Stores;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Views;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ZenbeNex.TelreRio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class MemberRoot : MasterDetailPage
    {
        public MemberRoot()
        {
            InitializeComponent();
            IsPresentedChanged += MemberRoot_IsPresentedChanged;

            MessagingCenter.Subscribe<OffersStore>(this, "offers_basicdata_updated", OnOffersBasicDataUpdated);
            MessagingCenter.Subscribe<MembersStore>(this, "MESSAGE_MEMBER_REQUESTS_UPDATED", OnMemberRequestsUpdated);
        }

        /// <summary>
        /// Gives -1 when there is no tabbed page or no current page, so the "&gt; 0" check in the
        /// back handler treats that case like the first tab.
        /// </summary>
        private int CurrentPageIndex => tabbedPage?.CurrentPage == null
            ? -1
            : tabbedPage.Children.IndexOf(tabbedPage.CurrentPage);

        protected override async void OnAppearing()
        {
            // Must run before the type check below; an unwrapped detail would fail the check and
            // the stack handlers would never be attached.
            EnsureNavigableDetail();
            if (Detail is NavigationPage page)
            {
                page.Popped += NavigationStack_Changed;
                page.Pushed += NavigationStack_Changed;
            }

            base.OnAppearing();
            await UpdateMenuButtonIndicator();
        }

        protected override void OnDisappearing()
        {
            if (Detail is NavigationPage page)
            {
                page.Popped -= NavigationStack_Changed;
                page.Pushed -= NavigationStack_Changed;
            }

            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Only applies at the root of the detail stack; deeper pages fall through to the base
            // handling.
            if (Detail is NavigationPage page && page.Navigation.NavigationStack.Count <= 1)
            {
                // Order matters: with the menu open on tab 2, the first press closes the menu, the
                // second selects tab 0, and the third reaches the base handler.
                if (IsPresented)
                {
                    IsPresented = false;
                    return true;
                }
                else if (CurrentPageIndex > 0)
                {
                    tabbedPage.CurrentPage = tabbedPage.Children[0];
                    return true;
                }
            }

            return base.OnBackButtonPressed();
        }

        private async void MemberRoot_IsPresentedChanged(object sender, EventArgs e)
        {
            if (Master is MainMenuPage mainMenu)
            {
                if (IsPresented)
                {
                    mainMenu.Initialize();
                }
                else
                {
                    // On close, the menu scroll is reset to the top without animation, so the next
                    // opening starts at the top.
                    var scrollView = mainMenu.FindElementByClassId("mainMenuScrollView", true) as ScrollView;
                    if (scrollView != null)
                    {
                        await scrollView.ScrollToAsync(0, 0, false);
                    }
                }
            }
        }

        public void EnsureNavigableDetail()
        {
            // A null detail is left alone, and a detail that is already a navigation page is not
            // wrapped again, so repeated calls change nothing.
            if (Detail != null && !(Detail is NavigationPage))
            {
                Detail = new AppNavigationPage(Detail);
            }
        }

        private void NavigationStack_Changed(object sender, NavigationEventArgs e)
        {
            if (sender is NavigationPage page)
            {
                // Pushing a second page makes the count 2 and disables the swipe; popping back to
                // 1 enables it again.
                IsGestureEnabled = page.Navigation.NavigationStack.Count <= 1;
            }
        }

        private async void TabbedPage_Appearing(object sender, EventArgs e)
        {
            await NaggingHelper.AcquirePass(true);
        }

        private void TabbedPage_CurrentPageChanged(object sender, EventArgs e)
        {
            if (sender is Xamarin.Forms.TabbedPage tabbedPage)
            {
                // Copies the selected child's title up to the tabbed page and, when there is one,
                // to the parent navigation bar.
                tabbedPage.Title = tabbedPage.CurrentPage?.Title;
                if (tabbedPage.Parent is NavigationPage parent)
                {
                    parent.Title = tabbedPage.Title;
                }

                switch (tabbedPage.CurrentPage)
                {
                    case HomePage _:
                        AnalyticsHelper.TrySendEvent("homepage", "open_page", null);
                        break;

                    case InStorePage _:
                        AnalyticsHelper.TrySendEvent("in_store", "open_page", null);
                        break;

                    // Savings events are sent only when the inner view's binding context is a
                    // SavingsViewModel; the selected year goes in as the format argument.
                    case SavingsPage page when page.Content is ContentView view:
                        if (view.Content?.BindingContext is SavingsViewModel model)
                        {
                            AnalyticsHelper.TrySendEvent("savings", "open_page", "year={0}", model.SelectedYear.ToString());
                        }
                        break;
                }
            }
        }

        private async Task UpdateMenuButtonIndicator()
        {
            // Errors from the request check go to the exception helper instead of escaping the
            // async void callers.
            try
            {
                var hasRequests = await NewItemsHelper.HasIncommingRequests();
                foreach (var page in tabbedPage.Children)
                {
                    if (page is AppContentPage appPage)
                    {
                        appPage.ShowMenuButtonIndicator = hasRequests;
                    }
                }
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
            }
        }

        private async void OnMemberRequestsUpdated(MembersStore sender)
        {
            await UpdateMenuButtonIndicator();
        }

        private async void OnOffersBasicDataUpdated(OffersStore sender)
        {
            await UpdateMenuButtonIndicator();
        }

        public void SetRoute(string routeName)
        {
            // Picks the first routable child with a matching name; an unknown name leaves the
            // current tab unchanged.
            var page = tabbedPage?.Children?.FirstOrDefault(x => x is IRoutablePage p && p.RouteName == routeName);
            if (page != null)
            {
                tabbedPage.CurrentPage = page;
            }

            // The gesture is re-enabled whether or not a route matched.
            IsGestureEnabled = true;
        }
    }
}
