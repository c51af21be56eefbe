using System;

using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
	/// <summary>
	/// PageModel for OffersCarousel.
	/// </summary>
	public class OffersCarouselPageModel : BaseViewModel
	{
		/// <summary>
		/// Initializes a new instance of the OffersCarouselPageModel class.
		/// </summary>
		/// <param name="contextItem">
		/// Current initial position of the carousel.
		/// </param>
		public OffersCarouselPageModel((long, long) contextItem)
		{
			// The starting item is stored on OffersCollectionViewModel, which this model later
			// reads back for title and analytics.
			OffersCollectionViewModel.ContextItem = contextItem;
			UpdateTitle(contextItem);
			// Each time the carousel sets its current item the title is refreshed and an open
			// event is sent; unsubscribed in Dispose.
			MessagingCenter.Subscribe<OffersCarouselViewModel>(this, "OFFERS_CAROUSEL_CURRENT_ITEM_SET", OnCurrentItemChanged);
		}

		/// <summary>
		/// Updates the Title property and reports the opened item.
		/// </summary>
		/// <param name="sender">The carousel whose current item was set.</param>
		private void OnCurrentItemChanged(OffersCarouselViewModel sender)
		{
			var contextItem = OffersCollectionViewModel.ContextItem;
			UpdateTitle(contextItem);

			if (contextItem != null)
			{
				// Type 1 is a coupon, 2 an offer, 3 news; other types send no event.
				var (position, count, type) = OffersCollectionViewModel.GetItemPositionAndCount(contextItem);

				switch (type)
				{
					case Helpers.OfferTypesHelper.COUPON:
						// Item1 of the context item is sent as the audience offer id.
						Helpers.AnalyticsHelper.TrySendEvent("coupons", "open_details", "audience_offer_id={0}", contextItem.Value.Item1.ToString());
						break;
					case Helpers.OfferTypesHelper.OFFER:
						Helpers.AnalyticsHelper.TrySendEvent("offers", "open_details", "audience_offer_id={0}", contextItem.Value.Item1.ToString());
						break;
					case Helpers.OfferTypesHelper.NEWS:
						Helpers.AnalyticsHelper.TrySendEvent("news", "open_details", "audience_offer_id={0}", contextItem.Value.Item1.ToString());
						break;
				}
			}
		}

		/// <summary>
		/// Updates the Title property.
		/// </summary>
		/// <param name="contextItem">Current position of the carousel.</param>
		private void UpdateTitle((long, long)? contextItem)
		{
			if (contextItem != null)
			{
				var (position, count, type) = OffersCollectionViewModel.GetItemPositionAndCount(contextItem);

				// For an unknown type the title keeps its previous value; e.g. the second of five
				// coupons reads "Kupon (2/5)".
				switch (type)
				{
					case Helpers.OfferTypesHelper.COUPON:
						Title = $"Kupon ({position}/{count})";
						break;
					case Helpers.OfferTypesHelper.OFFER:
						Title = $"Ponuda ({position}/{count})";
						break;
					case Helpers.OfferTypesHelper.NEWS:
						Title = $"Novost ({position}/{count})";
						break;
				}
			}
			else
			{
				Title = string.Empty;
			}
		}

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				MessagingCenter.Unsubscribe<OffersCarouselViewModel>(this, "OFFERS_CAROUSEL_CURRENT_ITEM_SET");
			}
		}

		#endregion
	}
}
