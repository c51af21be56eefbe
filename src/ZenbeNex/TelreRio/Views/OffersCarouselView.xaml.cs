/*
 * Shows offers in a carousel where every item uses one detail template, and logs an analytics
 * click-through when a link inside an offer's HTML label is followed, picking the event category
 * from the bound offer's type.
 */
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Views
{
	public partial class OffersCarouselView : ContentView
	{
		public OffersCarouselView()
		{
			// Must run first, because it loads the XAML resources that the selector lookup below
			// reads.
			InitializeComponent ();

			// Coupons, offers and news all open in the offer detail card.
			var itemTemplateSelector = (Helpers.OfferItemDataTemplateSelector)Resources["ItemTemplateSelector"];
			// The chained assignment gives all three properties the same DataTemplate instance.
			itemTemplateSelector.Coupon = itemTemplateSelector.Offer = itemTemplateSelector.News = new DataTemplate(new OfferDetailTemplate().LoadDataTemplate);
		}

		/// <summary>
		/// Does nothing if the sender is not an HtmlLabel or its binding context is not an
		/// OfferViewModel; e is never read or changed.
		/// </summary>
		static void HtmlLabel_Navigating(object sender, WebNavigatingEventArgs e)
		{
			var label = sender as Controls.HtmlLabel;

			if(label != null)
			{
				var viewModel = label.BindingContext as OfferViewModel;

				if (viewModel != null)
				{

                    // A type id that matches none of the three cases sends no event.
                    switch (viewModel.OfferTypeId)
                    {
                        case Helpers.OfferTypesHelper.COUPON:
                            Helpers.AnalyticsHelper.TrySendEvent("coupons", "click_through", "audience_offer_id={0}", viewModel.AudienceOfferId.ToString());
                            break;

                        case Helpers.OfferTypesHelper.OFFER:
                            Helpers.AnalyticsHelper.TrySendEvent("offers", "click_through", "audience_offer_id={0}", viewModel.AudienceOfferId.ToString());
                            break;

                        case Helpers.OfferTypesHelper.NEWS:
                            Helpers.AnalyticsHelper.TrySendEvent("news", "click_through", "audience_offer_id={0}", viewModel.AudienceOfferId.ToString());
                            break;
                    }
				}
			}
		}
	}
}
