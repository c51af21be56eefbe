/*
 * Passes the OfferViewModel bound to an event's StackLayout sender to OnEvent with OfferOpen.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Models;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Services.Api;

namespace ZenbeNex.TelreRio.Views
{
    public partial class InStoreView : AppContentView
    {
        void HandleOfferOpen(object sender, System.EventArgs e)
        {
            // If the sender isn't a StackLayout, or its BindingContext isn't an OfferViewModel,
            // this yields null and the event is ignored.
            var viewModel = (sender as Xamarin.Forms.StackLayout)?.BindingContext as OfferViewModel;
            if (viewModel != null)
            {
                sender.OnEvent(OfferOpen, viewModel, true);
            }
        }
    }
}
