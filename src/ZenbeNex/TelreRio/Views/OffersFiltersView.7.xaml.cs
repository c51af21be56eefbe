using Rg.Plugins.Popup.Contracts;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views
{
    public partial class OffersFiltersView : ContentView
    {
        #region Construtores

        /// <summary>
        /// InitializeComponent must run first so the XAML elements exist before any binding context
        /// change triggers a subscription.
        /// </summary>
        public OffersFiltersView()
        {
            InitializeComponent();
            // Re-runs on every BindingContext change, so each newly assigned view model gets
            // subscribed; a context of any other type, or null, subscribes nothing.
            BindingContextChanged += OffersFiltersView_BindingContextChanged;
        }

        private void OffersFiltersView_BindingContextChanged(object sender, EventArgs e)
        {
            if (BindingContext is OfferTypeFiltersViewModel viewModel)
                Subscribe(viewModel);
        }

        #endregion //Construtores
    }
}
