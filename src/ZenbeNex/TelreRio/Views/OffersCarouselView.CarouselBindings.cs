/*
 * Binds a carousel's items, current item and item-change command to properties of its binding
 * context, which is expected to be an offers carousel view model.
 */
using Xamarin.Forms;
using ZenbeNex.TelreRio.ViewModels;
namespace ZenbeNex.TelreRio.Views
{
	public partial class OffersCarouselView : ContentView
	{
		private static void BindOffersCarousel(CarouselView carousel)
		{
			// The path resolves to "OffersCollection.Items" on the binding context.
			carousel.SetBinding(ItemsView.ItemsSourceProperty, nameof(OffersCarouselViewModel.OffersCollection) + "." + nameof(OffersCollectionViewModel.Items));
			// TwoWay lets swipes update CurrentItem, and lets the view model's CurrentItem move
			// the carousel.
			carousel.SetBinding(CarouselView.CurrentItemProperty, nameof(OffersCarouselViewModel.CurrentItem), BindingMode.TwoWay);
			carousel.SetBinding(CarouselView.CurrentItemChangedCommandProperty, nameof(OffersCarouselViewModel.CurrentItemChangedCommand));
		}
	}
}
