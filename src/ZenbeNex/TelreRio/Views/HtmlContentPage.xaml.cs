/*
 * Shows HTML content for a menu route. The menu item is looked up in the codebook store to set the
 * page title, and the content view model is created only when the lazy host starts loading its
 * content. The host's BindingContext being an HtmlContentViewModel marks the content as loaded.
 * Later route changes either update that view model's URL or, if nothing is loaded yet, leave it
 * to the first load. Cleanup unhooks the handler and disposes the host.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Models;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Stores;
using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.Views
{
    public partial class HtmlContentPage : AppContentPage
    {
        /// <summary>
        /// Shared store; every ResolveItem call queries its menu items again.
        /// </summary>
        private readonly CodebookStore _codebookStore = CodebookStore.Instance;

        public HtmlContentPage(object routeParameter, object routeParameterData)
            : base("html_content", routeParameter, routeParameterData)
        {
            InitializeComponent();
            // Deferring view model creation to this event means nothing is fetched until the host
            // actually loads.
            lazyHost.ContentLoading += LazyHost_ContentLoading;
        }

        protected async override Task ExecuteInitializeCommand()
        {
            // No analytics event here, so opening is counted only on first content load or a route
            // update; a missing match leaves the title null.
            var item = await this.ResolveItem();
            this.Title = item?.Title;
            await base.ExecuteInitializeCommand();
        }

        private async void LazyHost_ContentLoading(object sender, EventArgs e)
        {
            // The type check stops a repeated ContentLoading from replacing an existing view
            // model.
            if (!(this.lazyHost.BindingContext is HtmlContentViewModel))
            {
                var item = await this.ResolveItem(true);
                if (item != null)
                {
                    this.Title = item.Title;
                    // String route data passed to the page wins over the menu item's own
                    // RouteParameterData.
                    this.lazyHost.BindingContext = new HtmlContentViewModel(this.RouteParameterData as string ?? item.RouteParameterData);
                }
            }
        }

        protected override void Cleanup()
        {
            base.Cleanup();

            if (this.lazyHost != null)
            {
                // Unhooked before disposing so the handler cannot run on a disposed host.
                this.lazyHost.ContentLoading -= LazyHost_ContentLoading;
                this.lazyHost.Dispose();
            }
        }

        public override async void UpdateRouteParameter(object routeParameter, object routeParameterData)
        {
            base.UpdateRouteParameter(routeParameter, routeParameterData);

            // If content has not loaded yet, the later ContentLoading picks up the new parameter
            // instead.
            if (this.lazyHost.BindingContext is HtmlContentViewModel viewModel)
            {
                var item = await this.ResolveItem(true);
                if (item != null)
                {
                    this.Title = item.Title;
                    await viewModel.UpdateContentUrl(this.RouteParameterData as string ?? item.RouteParameterData);
                }
            }
        }

        /// <summary>
        /// A page open (its content's first load, or a new route parameter) sends an "open_page"
        /// analytics event. Returns null when the parameter is not a string or no menu item matches.
        /// </summary>
        private async Task<MobileAppMenuItem> ResolveItem(bool sendOpenPageEvent = false)
        {
            if (this.RouteParameter is string routeParameter)
            {
                if (sendOpenPageEvent) AnalyticsHelper.TrySendEvent(routeParameter, "open_page");

                // A match needs both this page's RouteName and the string parameter; a null item
                // list yields null.
                return (await _codebookStore
                    .GetMenuItems(null))?
                    .FirstOrDefault(x => x.RouteName == RouteName && x.RouteParameter == routeParameter);
            }
            return null;
        }
    }
}
