/*
 * Shows a list of offers and keeps its scroll position in step with the bound view model. Every
 * item type is drawn with one shared template. A handler on the offer collection follows whichever
 * view model is bound. When the parent page appears, enough offers are loaded to reach the last
 * viewed item before scrolling to it.
 */
using System.Linq;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public sealed partial class OffersListView : AppContentView
	{
		OffersListViewModel _offersListViewModel;

		public OffersListView()
		{
			InitializeComponent();

			// Coupons, offers and news all show as the offer card.
			var itemTemplateSelector = (OfferItemDataTemplateSelector)Resources["ItemTemplateSelector"];
			itemTemplateSelector.Coupon = itemTemplateSelector.Offer = itemTemplateSelector.News = new DataTemplate(new OfferItemTemplate().LoadDataTemplate);
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// Detach from the previous view model first, so rebinding never leaves duplicate
			// handlers on an old collection.
			if (_offersListViewModel != null)
			{
				_offersListViewModel.OffersCollection.Items.CollectionChanged -= Items_CollectionChanged;
			}

			if (BindingContext is OffersListViewModel offersListViewModel)
			{
				_offersListViewModel = offersListViewModel;
				_offersListViewModel.OffersCollection.Items.CollectionChanged += Items_CollectionChanged;
			}
		}

		protected override void OnParentSet()
		{
			base.OnParentSet();
			// A null parent means the view was removed; unsubscribing stops the view model's
			// collection from holding a reference to this view.
			if (Parent is null && _offersListViewModel != null)
			{
				_offersListViewModel.OffersCollection.Items.CollectionChanged -= Items_CollectionChanged;
			}
		}

		protected override void OnParentPageAppearing(Page parentPage)
		{
			base.OnParentPageAppearing(parentPage);

			if (_offersListViewModel != null)
			{
				var positionAndCount = OffersCollectionViewModel.GetItemPositionAndCount(OffersCollectionViewModel.ContextItem);
				var position = positionAndCount.Item1;
				// Position is used as 1-based; clamping to 1 always targets at least the first
				// offer.
				position = System.Math.Max(position, 1);

				// Load needed offers
				var itemsToLoad = position - _offersListViewModel.OffersCollection.Items.Count;
				// E.g. position 5 with 3 items loaded appends 2, then index 4 is targeted.
				if (itemsToLoad > 0)
				{
					_offersListViewModel.OffersCollection.AppendMoreItems(itemsToLoad);
				}

				// Scroll to last offer viewed
				var offerVM = _offersListViewModel.OffersCollection.Items.ElementAtOrDefault(position - 1);
				// Null when the index lies past the loaded items, in which case no scroll happens.
				if (offerVM != null)
				{
					offersCollectionView.ScrollTo(offerVM, null, ScrollToPosition.MakeVisible, false);
				}
			}
		}

		void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// An emptied collection resets the view to the start, so a reload begins at the top.
			if ((_offersListViewModel?.OffersCollection?.Items?.Count ?? 0) == 0)
			{
				offersCollectionView?.ScrollTo(0, -1, ScrollToPosition.Start, false);
			}
		}
	}
}
